/*
 * Builds data requests carrying a status for one folder given by its full path.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestUpdateFolder
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string fullFolderPath, string status);
}
