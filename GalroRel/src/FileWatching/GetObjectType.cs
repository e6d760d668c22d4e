/*
 * Returns Folder or File depending on the path's attributes on disk, and Unknown when they cannot
 * be read, for example because the path no longer exists.
 */
using GalroRel.Models;

namespace GalroRel.FileWatching;

internal class GetObjectType : IGetObjectType
{
    public ObjectTypes GetType(string fullPath)
    {
        try
        {
            FileAttributes fa = File.GetAttributes(fullPath);

            if (fa.HasFlag(FileAttributes.Directory))
            {
                return ObjectTypes.Folder;
            }
            return ObjectTypes.File;
        }
        catch
        {
            return ObjectTypes.Unknown;
        }
    }
}
