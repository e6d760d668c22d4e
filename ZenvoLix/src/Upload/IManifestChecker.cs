/*
 * Public contract returning a bool check result for a given TransferDataModel.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    public interface IManifestChecker
    {
        bool CheckManifest(TransferDataModel transferData);
    }
}
