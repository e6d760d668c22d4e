/*
 * Declares adding block bytes to a file given its folder and path.
 */
namespace ZenvoLix.Transfer.Download
{
    internal interface IFileBuilder
    {
        void AddBlock(string folderPath, string filePath, byte[] blockBytes);
    }
}
