/*
 * Public contract with one step run on a TransferDataModel, returning nothing.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    public interface IChangesPrepareProcessor
    {
        void Process(TransferDataModel transferData);
    }
}
