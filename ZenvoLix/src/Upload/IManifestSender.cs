/*
 * Internal contract taking a TransferDataModel and a manifest string, returning a bool outcome.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IManifestSender
    {
        bool SendManifest(TransferDataModel transferData, string manifest);
    }
}
