using System;

namespace GalroRel.FileWatching;

//---------------------------------
// Setup for one watcher per project - will get a list of paths being worked in for all projects
//---------------------------------
public interface IProjectWatchManager
{
  /// <summary>
  /// Combines the FileWatchEvent notifications of all project watchers into this one event.
  /// </summary>
  event EventHandler FileWatchEvent;
  void Setup();
  void Dispose();
}
