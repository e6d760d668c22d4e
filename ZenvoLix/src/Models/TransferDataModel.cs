using LorraLix.Models;

namespace ZenvoLix.Transfer.Models
{
    /// <summary>
    /// Hold data related to the program's current project transfer.
    /// </summary>
    public class TransferDataModel
    {
        /// <param name="syncID"><inheritdoc cref="SyncModel.SyncID"/></param>
        /// <param name="projectID"><inheritdoc cref="SyncModel.Project"/></param>
        /// <param name="projectUserToken"><inheritdoc cref="ProjectModel.ProjectUserModel.ProjectUserToken" path="/summary"/></param>
        /// <param name="transferToken"><inheritdoc cref="SyncModel.TransferToken" path="/summary"/></param>
        /// <param name="transferType"><inheritdoc cref="SyncModel.TransferType"/></param>
        /// <param name="transferStatus"><inheritdoc cref="SyncModel.TransferStatus"/></param>
        /// <param name="clientToken"><inheritdoc cref="SyncModel.ClientToken"/></param>
        /// <param name="projectFolder">Local device's path of the project folder.</param>
        /// <param name="emailMessage"><inheritdoc cref="ProjectModel.EmailMessage"/></param>
        /// <param name="updateAccess"><inheritdoc cref="ProjectModel.Settings.UpdateAccess"/></param>
        /// <param name="transferStartDate">When was the start of the current transfer.</param>
        /// <param name="settings">Object constaining the device's application data and preferenced settings.</param>
        public TransferDataModel(
            string syncID,
            string projectID,
            string projectUserToken,
            string transferToken,
            string transferType,
            string transferStatus,
            string clientToken,
            string projectFolder,
            string emailMessage,
            bool updateAccess,
            string transferStartDate,
            Settings settings
        )
        {
            SyncID              = syncID;
            ProjectID           = projectID;
            ProjectUserToken    = projectUserToken;
            TransferToken       = transferToken;
            TransferType        = transferType;
            TransferStatus      = transferStatus;
            ClientToken         = clientToken;
            ProjectFolder       = projectFolder;
            EmailMessage        = emailMessage;
            UpdateAccess        = updateAccess;
            TransferStartDate   = transferStartDate;
            Settings            = settings;
        }

        /// <summary>
        /// Get/Set the transfer's date.
        /// </summary>
        internal string TransferStartDate { get; private set; }
        /// <summary>
        /// Object constaining the device's application data and preferenced settings.
        /// </summary>
        public Settings Settings { get; private set; }

        /// <summary>
        /// SyncID is used to link block rows to zp_Sync_Projects when the block list is stored.
        /// </summary>
        public readonly string SyncID;                      // See parameter <i>syncID</i>.
                internal readonly string ProjectID;         // See parameter <i>projectID</i>.
        public readonly string ProjectUserToken;            // See parameter <i>projectUserToken</i>.
        /// <summary>
        /// This is the only field that is not readonly; SetTransferToken replaces it. The token
        /// names the temp subfolder and the archive file, and it is also the decryption key for the
        /// block list.
        /// </summary>
        internal string TransferToken = "";                 // See parameter <i>transferToken</i>.
        public readonly string TransferType;                // See parameter <i>transferType</i>.
        internal readonly string TransferStatus;            // See parameter <i>transferStatus</i>.
        internal readonly string ClientToken;               // See parameter <i>clientToken</i>.
        internal readonly string ProjectFolder;             // See parameter <i>projectFolder</i>.
        internal readonly string EmailMessage;              // See parameter <i>emailMessage</i>.
        internal readonly bool UpdateAccess;                // See parameter <i>updateAccess</i>.

        /// <summary>
        /// Set the <see cref="TransferToken"/> property.
        /// </summary>
        /// <param name="transferToken">New value for the <see cref="TransferToken"/> property.</param>
        public void SetTransferToken(string transferToken)
        {
            TransferToken = transferToken;
        }

        /// <summary>
        /// Set the <see cref="TransferStartDate"/> property.
        /// </summary>
        /// <param name="transferStartDate">New value for the <see cref="TransferStartDate"/> property.</param>
        public void SetTransferStartDate(DateTime transferStartDate)
        {
            // This format matches the date strings written to the database, for example
            // "2024-01-05 13:07:09.042". Both the folder and file queries pass it as $syncDate.
            TransferStartDate = transferStartDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
