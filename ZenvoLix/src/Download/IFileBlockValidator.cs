/*
 * Declares validating one block's bytes for a file path, yielding FileBlockResults.
 */
namespace ZenvoLix.Transfer.Download
{
    internal interface IFileBlockValidator
    {
        FileBlockResults Validate(string filePath, int blockNumber, byte[] blockBytes);
    }
}
