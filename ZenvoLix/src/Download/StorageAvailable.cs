/*
 * Returns usable free space on the drive whose name equals the given location, keeping back 5% of
 * that drive's total size. A location matching no drive returns 0.
 */
using System;
using System.IO;

namespace ZenvoLix.Transfer.Download
{
    internal class StorageAvailable : IStorageAvailable
    {
        public long TotalStorage(string storageLocation)
        {
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    // The match is exact string equality against the drive name as the system
                    // reports it, including its trailing separator.
                    if (drive.Name == storageLocation)
                    {
                        // remove 5% overhead otherwise you run the chance 
                        // of actually causing the device to have issues
                        long decreaseStorageOverHead = (long)Math.Floor(drive.TotalSize * 0.05);
                        // A 1,000,000,000-byte drive with 200,000,000 free gives 150,000,000; free
                        // space under 5% gives a negative result.
                        return drive.AvailableFreeSpace - decreaseStorageOverHead;
                    }
                }
            }
            catch
            {
                throw;
            }

            return 0;
        }
    }
}
