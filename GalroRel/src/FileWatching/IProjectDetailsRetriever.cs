using GalroRel.Models;

namespace GalroRel.FileWatching;

//---------------------------------
//Requests upload / download details for a project
//---------------------------------
internal interface IProjectDetailsRetriever
{
  /// <summary>
  /// Builds the upload and download event details for one project.
  /// </summary>
  UploadDownloadEventArgs Retrieve(ProjectData projectData);
}
