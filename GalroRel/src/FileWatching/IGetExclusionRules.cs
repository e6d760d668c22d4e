/*
 * Produces the exclusion rules that apply to one project's data.
 */
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface IGetExclusionRules
{
  ExclusionRules GetRules(ProjectData projectData);
}
