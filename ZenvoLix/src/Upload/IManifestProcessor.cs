/*
 * Public contract running one step on a TransferDataModel, with no return value.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    public interface IManifestProcessor
    {
        void ProcessManifest(TransferDataModel transferData);
    }
}
