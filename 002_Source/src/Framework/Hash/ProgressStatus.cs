/*
 * Status values carried by FileProgressEventArgs for a file being hashed.
 */
namespace BrileRex.Hash
{
    public enum ProgressStatus
    {
        Starting,
        Working,
        Completed,
        Failed,
        NotFound
    }
}
