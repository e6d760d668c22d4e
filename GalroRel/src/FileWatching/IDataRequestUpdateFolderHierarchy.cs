/*
 * Builds data requests carrying a status for the folders under a parent path.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestUpdateFolderHierarchy
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, string status);
}
