/*
 * Cleanup step of the full check for one project.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckCleanup
{
  void Cleanup(ProjectData projectData);
}
