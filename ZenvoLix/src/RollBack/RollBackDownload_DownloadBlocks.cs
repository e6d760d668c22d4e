/*
 * Undoes the block-download stage. It deletes the temp folder named after the transfer token, with
 * everything inside it, and then marks every block row of the SyncID as WAITING_TO_DOWNLOAD with a
 * fresh ModifyDate. The folder is deleted first, so if that throws, the block rows are left
 * unchanged.
 */
using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackDownload_DownloadBlocks : IRollBackDownload_DownloadBlocks {
        private IDataAccessor dataAccessor;
        public RollBackDownload_DownloadBlocks(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Renames all blocks to WAITING_TO_DOWNLOAD and removes all partial downloads
        /// </summary>
        public void RollBack(TransferDataModel transferData) {
            try {
                // Reset folder
                string syncFolderPath = Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken);
                // The existence check turns a missing folder into a no-op instead of an exception.
                // The true argument removes all nested files and folders.
                if (Directory.Exists(syncFolderPath)) {
                    Directory.Delete(syncFolderPath, true);
                }

                // Reset Blocks
                string commandText = @"
                    UPDATE
                        zp_Sync_Projects_Blocks
                    SET
                        BlockStatus = 'WAITING_TO_DOWNLOAD',
                        ModifyDate = $modifyDate
                    WHERE
                        SyncID = $syncID
                    ;";
                // ModifyDate is written as UTC text in year-month-day
                // hour:minute:second.millisecond form, the same format RollBackFinaliser uses.
                List<DataParameter> parameters = [
                    new () {
                        Key = "$syncID",
                        Value = transferData.SyncID },
                    new () {
                        Key = "$modifyDate",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                ];
                dataAccessor.Execute([new (commandText, parameters)]);
            } catch {
                throw;
            }
        }
    }
}
