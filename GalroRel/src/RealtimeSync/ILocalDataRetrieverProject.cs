/*
 * Supplies one project user's local data as a byte array.
 */
namespace GalroRel.RealtimeSync;

internal interface ILocalDataRetrieverProject
{
  byte[] RetrieveLocalData(string projectUserToken);
}
