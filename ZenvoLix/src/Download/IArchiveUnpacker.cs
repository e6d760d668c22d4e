/*
 * Declares a void operation that unpacks the archive for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    public interface IArchiveUnpacker
    {
        void Unpack(TransferDataModel transferData);
    }
}
