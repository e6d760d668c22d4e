/*
 * Appends a block's bytes at the current end of the temp file, creating the folder and file if
 * absent. Position isn't checked here, so callers must confirm order first.
 */
using System.IO;
using System.Linq;

namespace ZenvoLix.Transfer.Download
{
    internal class FileBuilder : IFileBuilder
    {
        public void AddBlock(string folderPath, string filePath, byte[] blockBytes)
        {
            try
            {
                Directory.CreateDirectory(folderPath);

                using (var fileStream = new FileStream(filePath, FileMode.Append))
                {
                    fileStream.Write(blockBytes, 0, blockBytes.Length);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
