/*
 * Three-way BackMX choice for dynamic DNS requests: Yes, No or NoChg.
 */
namespace BrileRex.Net
{
    public enum DynDnsBackMX
    {
        Yes,
        No,
        NoChg
    }
}
