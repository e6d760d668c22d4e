/*
 * Contract that raises realtime data events. It is set up and disposed, and each call with
 * settings returns a bool.
 */
using LorraLix.Models;

namespace GalroRel.RealtimeSync;

//---------------------------------
// Synchronises server for current device
//---------------------------------
internal interface IRealtimeProcessor
{
  event EventHandler RealtimeDataEvent;
  void Setup();
  void Dispose();
  bool Process(Settings settings);
}
