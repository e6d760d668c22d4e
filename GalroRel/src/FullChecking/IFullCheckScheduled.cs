/*
 * Reports whether a full check is scheduled for one project.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckScheduled
{
  bool IsScheduled(ProjectData projectData);
}
