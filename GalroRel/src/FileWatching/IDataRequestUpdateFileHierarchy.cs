/*
 * Builds data requests carrying a status for the files under a parent path.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestUpdateFileHierarchy
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, string status);
}
