/*
 * Builds the data requests for a deleted file within one project.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestDeleteFile
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string filePath);
}
