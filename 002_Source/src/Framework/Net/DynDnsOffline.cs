/*
 * Two-value Offline flag for dynamic DNS requests: Yes or No.
 */
namespace BrileRex.Net
{
    public enum DynDnsOffline
    {
        Yes,
        No
    }
}
