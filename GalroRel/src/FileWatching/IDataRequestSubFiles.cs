/*
 * Builds data requests for the files under a parent path, applying exclusion rules.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestSubFiles
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, ExclusionRules exclusionRules);
}
