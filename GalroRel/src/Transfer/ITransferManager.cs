/*
 * Transfer contract set up from settings, raising transfer process events.
 */
using LorraLix.Models;

namespace GalroRel.Transfer;

public interface ITransferManager
{
  event EventHandler TransferProcessEvent;
  void Setup(Settings settings);
  void Dispose();
}
