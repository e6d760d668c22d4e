/*
 * Removes a transfer's local traces: its zip file, its temp folder named after the transfer token,
 * and its rows in the folders, files and blocks tables. The files are deleted first, and then all
 * three DELETE statements go to the data accessor in a single Execute call. Missing files or
 * folders are skipped, and a sync with no rows simply deletes nothing.
 */
using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Shared {
    internal class TransferCleaner : ITransferCleaner {
        private readonly IDataAccessor dataAccessor;
        private const string FileType = ".zip";
        public TransferCleaner(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Deletes all the zip files, folders, and inserted data related to this sync.
        /// </summary>
        /// <param name="transferData"></param>
        public void Clean(TransferDataModel transferData) {
            try {
                // Delete the zip file
                string syncFolderPath = Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken);
                // The zip sits inside the sync folder and is named after the token. For example,
                // token abc gives TempFolderPath/abc/abc.zip.
                string syncDataZipPath = Path.Combine(syncFolderPath, transferData.TransferToken + FileType);
                // The zip is removed on its own first, although the recursive folder delete below
                // would also remove it.
                if (File.Exists(syncDataZipPath)) {
                    File.Delete(syncDataZipPath);
                }

                // Clean-out our sync folder
                if (Directory.Exists(syncFolderPath)) {
                    Directory.Delete(syncFolderPath, true);
                }

                // Clean-out the database tables
                List<DataRequest> requests = [];
                string commandText = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Folders
                    WHERE
                        SyncID = $syncID
                    ;";
                List<DataParameter> parameters = [
                    new DataParameter() {
                        Key = "$syncID",
                        Value = transferData.SyncID
                    }
                ];
                // All three requests reuse this parameter list, since each binds only $syncID.
                requests.Add(new (commandText, parameters));

                commandText = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Files
                    WHERE
                        SyncID =$syncID
                    ;";
                requests.Add(new (commandText, parameters));

                commandText = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Blocks
                    WHERE
                        SyncID = $syncID
                    ;";
                requests.Add(new (commandText, parameters));

                // If deleting the zip or the folder throws, this call is never reached and the
                // table rows remain.
                dataAccessor.Execute(requests);
            } catch {
                throw;
            }
        }
    }
}
