/*
 * Builds data requests for the folders under a parent path, applying exclusion rules.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestSubFolders
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, ExclusionRules exclusionRules);
}
