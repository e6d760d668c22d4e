/*
 * Top-level contract, set up from settings, raising file-watch, realtime data and transfer events.
 */
using LorraLix.Models;
using GalroRel.Models;

namespace GalroRel;

public interface IWorkController
{
  event EventHandler FileWatchEvent;
  event EventHandler RealtimeDataEvent;
  event EventHandler TransferProcessEvent;
  void Setup(Settings settings);
  void Dispose();
}
