/*
 * Processes a concurrent queue of watcher events for one project, returning a bool.
 */
using System.Collections.Concurrent;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IEventProcessor
{
  bool Process(ProjectData projectData, ConcurrentQueue<WatcherEvent> eventQueue, ExclusionRules exclusionRules);
}
