using System;
using System.Web;
using System.Data;
using LorraLix.Encryption;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;
using System.Collections.Generic;
using System.ComponentModel.Design;
using LorraLix.ExternalAccess;
using LorraLix.DataProcessing;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to handle the handshake.
    /// </summary>
    class HandShaker : IHandShaker
    {
        private IReceiverGetter receiverGetter;
        private IDataAccessor dataAccessor;
        private IExternalAccessor externalAccess;
        private IStringToDataSet stringToDataSet;
        private IEncryption encryption;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_receiverGetter">The receiver getter object.</param>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        /// <param name="_externalAccess">The global IExternalAccessor object.</param>
        /// <param name="_stringToDataSet">The global IStringToDataSet object.</param>
        /// <param name="_encryption">The global IEncryption object.</param>
        public HandShaker(IReceiverGetter _receiverGetter, IDataAccessor _dataAccessor, IExternalAccessor _externalAccess, IStringToDataSet _stringToDataSet, IEncryption _encryption)
        {
            receiverGetter = _receiverGetter;
            dataAccessor = _dataAccessor;
            externalAccess = _externalAccess;
            stringToDataSet = _stringToDataSet;
            encryption = _encryption;
        }

        /// <summary>
        /// Perform a handshake with the backend.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public bool HandShake(TransferDataModel transferData)
        {
            // already done this before with this token, use this token and skip other logic
            if (Guid.TryParse(transferData.TransferToken, out Guid transferToken2))
            {
                return true;
            }

            try
            {
                string receiverString = "";
                // Receivers are only sent when the transfer may change access; otherwise an empty
                // string goes to the service.
                if (receiverGetter != null && transferData.UpdateAccess)
                {
                    receiverString = receiverGetter.GetReceivers(transferData);
                }

                // set encryption key
                encryption.SetEncryptionKey(transferData.Settings.DeviceToken);

                // GetTransferRequestToken
                Dictionary<string, string> arguments = new Dictionary<string, string>
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "clientToken", transferData.ClientToken },
                    { "transferType", transferData.TransferType },
                    { "message", encryption.Encrypt(HttpUtility.UrlEncode(transferData.EmailMessage)) },
                    { "receivers", receiverString }
                };
                // The message is URL-encoded first and then encrypted, so the service has to
                // decrypt and then URL-decode it.
                string output = externalAccess.MakeRequest("GetTransferRequestToken", arguments, transferData.Settings.WebserviceConnection);

                // stop here if the server could not create a secure token
                DataSet recordset = stringToDataSet.Convert(output);
                // An empty result, or a first row with no columns, means the service did not issue
                // a token, so false is returned and nothing is stored.
                if (recordset.Tables.Count == 0 || recordset.Tables[0].Rows.Count == 0 || recordset.Tables[0].Rows[0].ItemArray.Length == 0)
                {
                    return false;
                }

                // get the transfer token
                string? returnedTransferToken = recordset.Tables[0].Rows[0]["TransferToken"].ToString();
                // Anything that is not a Guid is rejected, which keeps the early-return check at
                // the top of this method meaningful on the next call.
                if (returnedTransferToken == null || !Guid.TryParse(returnedTransferToken, out Guid transferToken))
                {
                    return false;
                }

                // save the transfer token
                string query =
                """

                UPDATE
                    zp_Sync_Projects
                SET
                    TransferToken = $transferToken,
                    ModifyDate = $modifyDate
                WHERE
                    ClientToken = $clientToken
                """;

                List<DataParameter> parameters =
                [
                    new DataParameter { Key = "$transferToken", Value = returnedTransferToken },
                    new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                    new DataParameter { Key = "$clientToken", Value = transferData.ClientToken },
                ];
                // The token is saved to the database before it is set on transferData, so a failed
                // write throws and the in-memory token stays unset.
                dataAccessor.Execute([new DataRequest(query, parameters)]);
                transferData.SetTransferToken(returnedTransferToken);

                // success
                return true;
            }
            catch
            {
                throw;
            }
        }
    }
}
