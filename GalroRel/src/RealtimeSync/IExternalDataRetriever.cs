/*
 * Obtains external data bytes from local data bytes and settings.
 */
using LorraLix.Models;

namespace GalroRel.RealtimeSync;

internal interface IExternalDataRetriever
{
  byte[] RetrieveExternalData(byte[] localData, Settings settings);
}
