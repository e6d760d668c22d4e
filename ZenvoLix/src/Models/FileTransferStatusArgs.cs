namespace ZenvoLix.Transfer.Models
{
    /// <summary>
    /// Containes data related to a project transfer.
    /// </summary>
    public class FileTransferStatusArgs : EventArgs
    {
        /// <param name="transferStatus">Current status of the transfer.</param>
        /// <param name="projectUserToken">Token of the transfer's <see cref="LorraLix.Models.ProjectModel.ProjectUser">project user</see>.</param>
        public FileTransferStatusArgs(string transferStatus, string projectUserToken)
        {
            // Both values are set only here, so the arguments cannot change after they are raised.
            TransferStatus = transferStatus;
            
            ProjectUserToken = projectUserToken;
        }

        /// <summary>
        /// Current transceiving status of the SyncItemDetails.
        /// </summary>
        public string TransferStatus { get; private set; }
        /// <summary>
        /// Token of the transfer's <see cref="LorraLix.Models.ProjectModel.ProjectUser">project user</see>.
        /// </summary>
        public string ProjectUserToken { get; private set; }
    }
}
