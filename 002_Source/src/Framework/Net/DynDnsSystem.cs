/*
 * Selects which dynamic DNS system an update targets, with Custom as the third choice.
 */
namespace BrileRex.Net
{
    public enum DynDnsSystem
    {
        DynDns,
        StatDns,
        Custom
    }
}
