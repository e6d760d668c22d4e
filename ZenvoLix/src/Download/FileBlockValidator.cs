/*
 * Decides from the temp file's length and bytes whether a block, by its 1-based index, is next to
 * append, already written, or inconsistent. Each block is taken to start at (index − 1) ×
 * 1,048,576 bytes, so every block but the last must be exactly that size.
 */
using System.IO;
using ZenvoLix.Exceptions;

namespace ZenvoLix.Transfer.Download
{
    internal class FileBlockValidator : IFileBlockValidator
    {
        private const long BlockSize = 1048576; // 1 MB Block Size Expected

        public FileBlockResults Validate(string filePath, int blockIndex, byte[] blockData)
        {
            if (!File.Exists(filePath))
            {
                // With no file yet, only block 1 may start it; a later block means earlier ones
                // never arrived.
                if (blockIndex == 1)
                {
                    return FileBlockResults.ReadyToProcess;
                }

                return FileBlockResults.Failed;
            }

            FileInfo fileInfo = new FileInfo(filePath);
            var currentFileSize = fileInfo.Length;

            // A file ending exactly at this block's start means it is next to append; block 3
            // needs 2,097,152 bytes on disk.
            if (currentFileSize == (blockIndex - 1) * BlockSize)
            {
                return FileBlockResults.ReadyToProcess;
            }

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Seek((blockIndex - 1) * BlockSize, SeekOrigin.Begin);
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    byte[] blockRead = binaryReader.ReadBytes(blockData.Length);
                    // A short read also covers a file that ends before the offset, because reading
                    // past the end returns no bytes.
                    if (blockRead.Length != blockData.Length)
                    {
                        return FileBlockResults.Failed;
                    }

                    for (int i = 0; i < blockRead.Length; i++)
                    {
                        if (blockRead[i] != blockData[i])
                        {
                            return FileBlockResults.Failed;
                        }
                    }

                    // Complete is returned only when every byte at the offset equals the given
                    // block.
                    return FileBlockResults.Complete;
                }
            }
        }
    }
}
