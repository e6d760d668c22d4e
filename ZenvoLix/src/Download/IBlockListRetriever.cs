/*
 * Declares retrieving a transfer's block list as a single string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    internal interface IBlockListRetriever
    {
        string Retrieve(TransferDataModel transferData);
    }
}
