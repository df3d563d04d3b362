/*
 * Result codes for a dynamic DNS update; Unknown is the last of the fourteen members.
 */
namespace BrileRex.Net
{
    public enum DynDnsStatusCode
    {
        BadSys,
        BadAgent,
        BadAuth,
        Donator,
        Good,
        NoChg,
        NotFQDN,
        NoHost,
        Yours,
        NumHost,
        Abuse,
        DnsErr,
        E911,
        Unknown
    }
}
