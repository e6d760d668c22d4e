/*
 * Declares initialising from chain bytes and building a chain string from block bytes.
 */
namespace ZenvoLix.Transfer.Upload
{
    internal interface IBlockChainBuilder
    {
        void Initialise(byte[] chainData);
        string BuildBlockChain(byte[] blockData);
    }
}
