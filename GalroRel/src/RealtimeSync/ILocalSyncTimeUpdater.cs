namespace GalroRel.RealtimeSync;

//---------------------------------
// Writes the current datetime to the database, which identifies when the local data was last synced
//---------------------------------
public interface ILocalSyncTimeUpdater
{
  /// <summary>
  /// Stores time under timeKey; returns a bool result.
  /// </summary>
  bool Update(string timeKey, DateTime time);
}
