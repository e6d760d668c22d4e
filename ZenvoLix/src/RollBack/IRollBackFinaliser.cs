/*
 * Declares the step that finalises a rollback for a given transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackFinaliser
    {
        void Finalise(TransferDataModel transferData);
    }
}
