/*
 * Switches transfer suspension on or off for one project.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckTransferSuspend
{
  void SetSuspendState(ProjectData projectData, bool suspend);
}
