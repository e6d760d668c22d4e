/*
 * Contract for getting the total size of a folder tree.
 */
namespace GalmeFen.Storage
{
    public interface IStorageTotalFolderLocal
    {
        long GetTotalSize(string rootPath);
    }
}
