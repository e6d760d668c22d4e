/*
 * Internal contract taking a TransferDataModel plus a cut-off date passed as a string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IChangesPreparer
    {
        void Prepare(TransferDataModel transferData, string cutOffDate);
    }
}
