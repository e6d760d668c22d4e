/*
 * Sets a project's full check status from a bool flag.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckSetStatus
{
  void SetStatus(ProjectData projectData, bool status);
}
