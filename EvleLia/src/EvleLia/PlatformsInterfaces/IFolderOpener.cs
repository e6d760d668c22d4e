/*
 * Platform hook for opening a folder given its path; it returns a bool.
 */
namespace EvleLia.PlatformsInterfaces;

internal interface IFolderOpener
{
    bool Open(string folderPath);
}
