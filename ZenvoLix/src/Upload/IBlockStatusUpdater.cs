/*
 * Internal contract with overloads that apply a status string either to a list of string entries
 * or to one numbered block.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IBlockStatusUpdater
    {
        void UpdateStatus(TransferDataModel transferData, List<string> blockData, string status);
        void UpdateStatus(TransferDataModel transferData, int blockNumber, string status);
    }
}
