/*
 * Checks one project's folders as part of the full check.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckFolders
{
  void Process(ProjectData projectData);
}
