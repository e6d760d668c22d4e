using GalroRel.Models;

namespace GalroRel.FileWatching;

//---------------------------------
// Determines whether path is file or folder
//---------------------------------
public interface IGetObjectType
{
  /// <summary>
  /// Returns Unknown when the path cannot be classed as a file or folder.
  /// </summary>
  ObjectTypes GetType(string fullPath);
}
