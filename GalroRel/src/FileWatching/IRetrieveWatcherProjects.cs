using GalroRel.Models;

namespace GalroRel.FileWatching;

//---------------------------------
// Retrieves valid paths for watching from the database
//---------------------------------
public interface IRetrieveWatcherProjects
{
  /// <summary>
  /// Returns the projects whose paths should be watched.
  /// </summary>
  List<ProjectData> GetPaths();
}
