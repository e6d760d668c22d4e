/*
 * Decides whether a transfer fits on disk by comparing the size reported by StorageRequired with
 * free space from StorageAvailable. If temp and destination are the same location, it needs twice
 * the size free there; otherwise each location needs the full size. A negative size, returned when
 * the server's reply isn't a number, fails the check.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    internal class StorageChecker : IStorageChecker
    {
        private IStorageRequired storageRequired;
        private IStorageAvailable storageAvailable;

        public StorageChecker(
            IStorageRequired _storageRequired,
            IStorageAvailable _storageAvailable)
        {
            storageRequired = _storageRequired;
            storageAvailable = _storageAvailable;
        }

        public bool CheckStorage(TransferDataModel transferData, string tempLocation, string destinationLocation)
        {
            try
            {
                var totalStorageRequired = storageRequired.TotalStorage(transferData);

                if (totalStorageRequired < 0)
                {
                    return false;
                }

                // Locations are compared as plain strings, so two spellings of one drive are
                // treated as separate drives.
                if (tempLocation == destinationLocation)
                {
                    // One drive holds both the temp file and the final copy, so 500 bytes required
                    // needs 1,000 free.
                    return storageAvailable.TotalStorage(tempLocation) >= (totalStorageRequired * 2);
                }
                else
                {
                    // The temp location is checked first, and the destination is queried only when
                    // the temp location has enough room.
                    if (storageAvailable.TotalStorage(tempLocation) < totalStorageRequired)
                    {
                        return false;
                    }

                    return storageAvailable.TotalStorage(destinationLocation) >= totalStorageRequired;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
