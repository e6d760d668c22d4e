/*
 * Builds the data requests for a created file, given its modify date.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestCreateFile
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string filePath, DateTime modifyDate);
}
