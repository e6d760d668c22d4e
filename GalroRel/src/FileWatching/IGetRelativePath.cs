/*
 * Contract computing a path relative to a given root from a full path.
 */
using GalroRel.Models;

namespace GalroRel.FileWatching;

//---------------------------------
// Get the relative path
//---------------------------------
public interface IGetRelativePath
{
  string GetPath(string fullPath, string pathRoot);
}
