/*
 * Computes a size figure for a folder tree by visiting folders breadth first from rootPath. Each
 * folder adds its relative path length, or 1 for the root. Each file adds that amount plus its
 * name length and byte length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorraLix.DataAccess;

namespace GalmeFen.Storage
{
    internal class StorageTotalFolderLocal : IStorageTotalFolderLocal
    {

        public long GetTotalSize(string rootPath)
        {

            try
            {
                long totalStorageSize = 0;
                var dirsToCheck = new List<string>() { rootPath };

                while (dirsToCheck.Count > 0)
                {
                    var dirToCheck = dirsToCheck[0];
                    _ = dirsToCheck.Remove(dirToCheck);
                    // Get relative path
                    var relative = dirToCheck.Replace(rootPath, "");
                    var addSize = relative.Length == 0 ? 1 : relative.Length;
                    totalStorageSize += addSize;
                    //Get Dirs
                    var subDirs = Directory.GetDirectories(dirToCheck);
                    dirsToCheck.AddRange(subDirs);

                    //Get Files
                    foreach (var fileToCheck in Directory.EnumerateFiles(dirToCheck))
                    {
                        FileInfo fi = new(fileToCheck);
                        // Example: a root with subfolder /a holding a 10-byte x.txt gives 1 for
                        // the root, 2 for /a, then 2+5+10=17, for a total of 20.
                        totalStorageSize += (addSize + fi.Name.Length + fi.Length);
                    }
                }

                return totalStorageSize;
            }
            catch
            {
                throw;
            }
        }

    }
}
