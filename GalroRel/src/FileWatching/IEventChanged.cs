/*
 * Turns one watcher change event into data requests, given the exclusion rules.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IEventChanged
{
  List<DataRequest> ProcessEvent(ProjectData projectData, WatcherEvent watcherEvent, ExclusionRules exclusionRules);
}
