/*
 * Declares measuring storage at a given location, returned as a long.
 */
namespace ZenvoLix.Transfer.Download
{
    internal interface IStorageAvailable
    {
        long TotalStorage(string storageLocation);
    }
}
