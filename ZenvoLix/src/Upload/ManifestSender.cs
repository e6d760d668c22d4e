/*
 * Encrypts the formatted manifest, keyed on the transfer token, and posts it to the web service's
 * 'SetUploadList' request together with the version, user-device, device and transfer tokens. It
 * returns true only when the response text is exactly 'SUCCESS'.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.Encryption;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Upload;

internal class ManifestSender : IManifestSender
{
    private readonly IExternalAccessor _externalAccess;
    private readonly IEncryption _encryption;

    public ManifestSender(IExternalAccessor _externalAccess, IEncryption _encryption)
    {
        this._externalAccess = _externalAccess;
        this._encryption = _encryption;
    }

    /// <summary>
    /// Send the manifest to the webserver
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <param name="manifest">The manifest block data</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public bool SendManifest(TransferDataModel transferData, string manifest)
    {
        try
        {
            // The key is set on the injected encryption object right before Encrypt, so the
            // manifest is always encrypted with this transfer's token.
            _encryption.SetEncryptionKey(transferData.TransferToken);
            string encryptedManifest = _encryption.Encrypt(manifest);

            Dictionary<string, string> postData = new Dictionary<string, string>
            {
                { "versionToken", transferData.Settings.VersionToken },
                { "userDeviceToken", transferData.ProjectUserToken },
                { "deviceID", transferData.Settings.DeviceToken },
                { "transferToken", transferData.TransferToken },
                { "uploadList", encryptedManifest }
            };

            string returnData = _externalAccess.MakeRequest("SetUploadList", postData, transferData.Settings.WebserviceConnection);
            // Any other reply, including one that differs only in case or whitespace, gives false,
            // and the blocks are left unmarked.
            return returnData == "SUCCESS";
        }
        catch
        {
            throw;
        }
    }
}
