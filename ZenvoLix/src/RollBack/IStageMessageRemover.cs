using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    /// <summary>
    /// Declares removing a transfer's messages that were recorded under a named stage.
    /// </summary>
    internal interface IStageMessageRemover
    {
        void RemoveMessages(TransferDataModel transferData, string stageName);
    }
}
