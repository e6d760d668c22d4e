/*
 * Runs a full check of one project, returning a bool outcome.
 */
using GalroRel.FileWatching;
using GalroRel.Models;
using GalroRel.RealtimeSync;

namespace GalroRel.FullChecking;

public interface IFullCheck
{
  bool Process(ProjectData projectData);
}
