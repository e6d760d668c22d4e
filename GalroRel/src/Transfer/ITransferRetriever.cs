/*
 * Retrieves the transfer data models for the given settings.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.Models;

namespace GalroRel.Transfer;

internal interface ITransferRetriever
{
  List<TransferDataModel> Retrieve(Settings settings);
}
