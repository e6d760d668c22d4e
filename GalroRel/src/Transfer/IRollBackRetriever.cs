/*
 * Retrieves the transfer rollback data list for the given settings.
 */
using LorraLix.Models;
using GalroRel.Models;

namespace GalroRel.Transfer;

internal interface IRollBackRetriever
{
  List<TransferRollBackData> Retrieve(Settings settings);
}
