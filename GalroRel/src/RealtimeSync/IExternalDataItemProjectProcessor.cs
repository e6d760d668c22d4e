/*
 * Reads one project's external data from a binary reader into data requests, raising realtime
 * events.
 */
using LorraLix.DataAccess;

namespace GalroRel.RealtimeSync;

internal interface IExternalDataItemProjectProcessor
{
  event EventHandler RealtimeDataEvent;
  List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader);
}
