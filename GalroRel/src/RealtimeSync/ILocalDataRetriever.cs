/*
 * Supplies the local data as a byte array.
 */
namespace GalroRel.RealtimeSync;

internal interface ILocalDataRetriever
{
  byte[] RetrieveLocalData();
}
