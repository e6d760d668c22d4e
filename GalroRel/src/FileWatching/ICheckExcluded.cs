/*
 * Reports whether one object path is excluded under the given rules.
 */
using GalroRel.Models;

namespace GalroRel.FileWatching;

public interface ICheckExcluded
{
  bool IsExcluded(string objectPath, ExclusionRules rules);
}
