/*
 * Checks one project's files as part of the full check.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking;

public interface IFullCheckFiles
{
  void Process(ProjectData projectData);
}
