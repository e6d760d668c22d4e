/*
 * Public contract that acts on a TransferDataModel and returns no result to callers.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload;

public interface IManifestBuilder
{
    void BuildManifest(TransferDataModel transferData);
}
