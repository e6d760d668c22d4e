/*
 * Internal contract producing a list of strings for a given TransferDataModel.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IManifestRetriever
    {
        List<string> RetrieveManifest(TransferDataModel transferData);
    }
}
