using LorraLix.Models;

namespace GalroRel.RealtimeSync;

//---------------------------------
// Setup for real time sync - creates an event for 'download' or 'upload' to notify calling app
//---------------------------------
public interface IRealtimeManager
{
  /// <summary>
  /// Raised when a sync produces a download or upload the caller should act on.
  /// </summary>
  event EventHandler RealtimeDataEvent;
  void Setup(Settings settings);
  void Dispose();
}
