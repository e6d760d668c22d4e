/*
 * Pairs a transfer data model with a target client status and a target server status, as used for
 * a rollback; the three values are set only by the internal constructor.
 */
using ZenvoLix.Transfer.Models;

namespace GalroRel.Models
{
    
    internal class TransferRollBackData
    {
        internal TransferDataModel TransferData { get; private set; }
        internal string TargetClientStatus { get; private set; }
        internal string TargetServerStatus { get; private set; }
        

        //
        // Construction
        //
        internal TransferRollBackData(TransferDataModel transferData, string targetClientStatus, string targetServerStatus)
        {
            TransferData = transferData;
            TargetClientStatus = targetClientStatus;
            TargetServerStatus = targetServerStatus;
        }

    }

}
