/*
 * Declares handling of one ZipArchiveEntry for a transfer; four keyed implementations exist.
 */
using System.IO.Compression;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    internal interface IArchiveFileProcessor
    {
        void Process(TransferDataModel transferData, ZipArchiveEntry entry);
    }
}
