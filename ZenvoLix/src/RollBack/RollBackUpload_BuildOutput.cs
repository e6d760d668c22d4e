/*
 * Removes the upload's temporary output folder, found at the settings' TempFolderPath combined
 * with the transfer token, together with everything inside it.
 */
using System.Data.Common;
using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class RollBackUpload_BuildOutput : IRollBackUpload_BuildOutput
    {

        #region Public Methods

        public void RollBack(TransferDataModel transferData) {

            try {

                // Delete the temp folder;
                string tempFolderPath = Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken);
                // The existence check skips the delete when the folder was never created, because
                // Directory.Delete throws on a missing folder.
                if (Directory.Exists(tempFolderPath)) {
                    
                    Directory.Delete(tempFolderPath, true);

                }

            }
            catch {

                throw;

            }

        }

        #endregion

    }
}
