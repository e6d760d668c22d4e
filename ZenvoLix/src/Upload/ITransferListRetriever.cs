/*
 * Internal contract returning a list of strings for a TransferDataModel, given a status string.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface ITransferListRetriever
    {
        List<string> GetTransferList(TransferDataModel transferData, string status);
    }
}
