/*
 * Three-way wildcard setting for dynamic DNS requests: On, Off or NoChg.
 */
namespace BrileRex.Net
{
    public enum DynDnsWildcard
    {
        On,
        Off,
        NoChg
    }
}
