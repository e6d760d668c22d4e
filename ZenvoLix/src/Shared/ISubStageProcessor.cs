/*
 * Declares adding progress messages, each with a description and maximum and current values, and
 * clearing a transfer's messages.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    internal interface ISubStageProcessor
    {
        void AddMessage(TransferDataModel transferData, string description, int maxValue, int currentValue);
        void ClearMessages(TransferDataModel transferData);
        
    }
}
