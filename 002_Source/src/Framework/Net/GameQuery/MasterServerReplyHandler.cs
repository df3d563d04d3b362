/*
 * Declares the handler signature for master server replies delivered in
 * MasterServerReplyEventArgs.
 */
namespace BrileRex.Net.GameQuery
{
    public delegate void MasterServerReplyHandler(object sender, MasterServerReplyEventArgs e);
}
