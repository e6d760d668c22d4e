/*
 * Contract for getting a project's total size change by token.
 */
namespace GalmeFen.Transfers
{
    public interface IProjectStorageChangeLocal
    {
        long GetTotalSize(string projectUserToken);
        Task<long> GetTotalSizeAsync(string projectUserToken);
    }
}
