/*
 * Holds a folder count, a file count and a total size, all long values set once by the constructor
 * without validation and read-only afterwards.
 */
namespace GalmeFen.Models;

public class ProjectSizeModel
{
    #region Constructor

    public ProjectSizeModel(long _folderCount, long _fileCount, long _totalSize)
    {
        FolderCount = _folderCount;
        FileCount = _fileCount;
        TotalSize = _totalSize;
    }

    #endregion

    #region Properties

    public long FolderCount { get; private set; }

    public long FileCount { get; private set; }

    public long TotalSize { get; private set; }

    #endregion
}
