/*
 * Classifies a path as a file or a folder, with a third Unknown value.
 */
namespace GalroRel.Models;

public enum ObjectTypes
{
  File,
  Folder,
  Unknown
}
