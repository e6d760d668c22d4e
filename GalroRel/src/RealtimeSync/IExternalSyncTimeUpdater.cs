using LorraLix.Models;

namespace GalroRel.RealtimeSync;

//---------------------------------
// Gets the last sync time from the database for the sync request and passes it into the local sync retriever
//---------------------------------
public interface IExternalSyncTimeUpdater
{
  /// <summary>
  /// Sync time is looked up by timeKey; returns a bool result.
  /// </summary>
  bool Update(string timeKey, Settings settings);
}
