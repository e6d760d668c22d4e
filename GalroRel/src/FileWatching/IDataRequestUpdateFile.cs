/*
 * Builds the data requests for an updated file, given a modify date.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IDataRequestUpdateFile
{
  List<DataRequest> GenerateRequests(ProjectData projectData, string filePath, DateTime modifyDate);
}
