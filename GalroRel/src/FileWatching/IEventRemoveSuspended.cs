/*
 * Removes items for one project based on a list of watcher events.
 */
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IEventRemoveSuspended
{
  void RemoveItems(ProjectData projectData, List<WatcherEvent> events);
}
