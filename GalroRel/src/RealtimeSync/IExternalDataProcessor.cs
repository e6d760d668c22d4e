/*
 * Processes a byte array of external data into a string result, with setup and disposal.
 */
using System;

namespace GalroRel.RealtimeSync;

internal interface IExternalDataProcessor
{
  event EventHandler RealtimeDataEvent;
  void Setup();
  void Dispose();
  string Process(byte[] externalData);
}
