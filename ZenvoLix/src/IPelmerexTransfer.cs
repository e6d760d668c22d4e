/*
 * Declares a transfer controlled through Start and Stop(permanent), exposing its
 * TransferDataModel, a running flag and TransferEvent.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer
{
    public interface IPelmerexTransfer
    {
        event EventHandler TransferEvent;

        TransferDataModel TransferData { get; }

        void Start(TransferDataModel transferData);

        void Stop(bool permanent);

        bool IsRunning();
    }
}
