/*
 * Reads an external token's data from a binary reader into data requests, with setup and disposal.
 */
using LorraLix.DataAccess;

namespace GalroRel.RealtimeSync;

internal interface IExternalDataItemProcessor
{
  event EventHandler RealtimeDataEvent;
  void Setup();
  void Dispose();
  List<DataRequest> Process(string externalToken, BinaryReader reader);
}
