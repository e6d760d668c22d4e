/*
 * Declares checking raw block bytes against a BlockData description, returning bool.
 */
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Download
{
    internal interface IBlockValidator
    {
        bool Validate(BlockData blockData, byte[] blockBytes);
    }
}
