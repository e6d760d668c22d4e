/*
 * Declares fetching one numbered block of a transfer, returned as a string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    internal interface IBlockDownloader
    {
        string Download(TransferDataModel transferData, int blockNumber);
    }
}
