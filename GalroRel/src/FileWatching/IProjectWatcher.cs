using System;
using GalroRel.Models;

namespace GalroRel.FileWatching;

//---------------------------------
// Configures the watcher for a specific target path
//---------------------------------
public interface IProjectWatcher
{
  /// <summary>
  /// Raised when this project's watcher finds changes.
  /// </summary>
  event EventHandler FileWatchEvent;

  /// <summary>
  /// The project passed to Setup.
  /// </summary>
  ProjectData ProjectData { get; }
  /// <summary>
  /// Setup must be called before any events are raised.
  /// </summary>
  void Setup(ProjectData projectData);
  void Dispose();
}
