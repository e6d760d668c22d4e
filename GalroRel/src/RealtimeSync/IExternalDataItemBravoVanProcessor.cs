using LorraLix.DataAccess;

namespace GalroRel.RealtimeSync;

internal interface IExternalDataItemBravoVanProcessor
{
  /// <summary>
  /// Reads one BravoVan's items for a project from the stream.
  /// </summary>
  List<DataRequest> Process(string projectUserToken, string bravoVanToken, BinaryReader reader);
}
