/*
 * Turns a rename event into data requests, based on what now exists at the new path. If the path's
 * attributes cannot be read, no requests are made. For a folder, the old path's folder and file
 * hierarchies are marked "Deleted", the new folder is marked "Active", and then requests are made
 * for its subfolders and files. For a file, the old record is deleted, and update and create
 * requests are made for the new path using the file's last write time. Exclusion rules decide only
 * the requests for the new path.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

internal class EventRenamed : IEventRenamed
{
    private readonly IGetObjectType _getObjectType;
    private readonly ICheckExcluded _checkExcluded;
    private readonly IDataRequestUpdateFolder _updateFolder;
    private readonly IDataRequestUpdateFileHierarchy _updateFileHierarchy;
    private readonly IDataRequestUpdateFolderHierarchy _updateFolderHierarchy;
    private readonly IDataRequestCreateFile _createFile;
    private readonly IDataRequestUpdateFile _updateFile;
    private readonly IDataRequestDeleteFile _deleteFile;
    private readonly IDataRequestSubFolders _subFolders;
    private readonly IDataRequestSubFiles _subFiles;

    public EventRenamed(IGetObjectType _getObjectType, ICheckExcluded _checkExcluded, IDataRequestUpdateFolder _updateFolder,
        IDataRequestUpdateFileHierarchy _updateFileHierarchy, IDataRequestUpdateFolderHierarchy _updateFolderHierarchy,
        IDataRequestCreateFile _createFile, IDataRequestUpdateFile _updateFile, IDataRequestDeleteFile _deleteFile,
        IDataRequestSubFolders _subFolders, IDataRequestSubFiles _subFiles)
    {
        this._getObjectType = _getObjectType;
        this._checkExcluded = _checkExcluded;
        this._updateFolder = _updateFolder;
        this._updateFileHierarchy = _updateFileHierarchy;
        this._updateFolderHierarchy = _updateFolderHierarchy;
        this._createFile = _createFile;
        this._updateFile = _updateFile;
        this._deleteFile = _deleteFile;
        this._subFolders = _subFolders;
        this._subFiles = _subFiles;
    }

    public List<DataRequest> ProcessEvent(ProjectData projectData, WatcherEvent watcherEvent, ExclusionRules exclusionRules)
    {
        try
        {
            // check object type (folder or file)
            var objType = _getObjectType.GetType(watcherEvent.FullPath);

            // Unknown obj type - no more processing
            if(objType == ObjectTypes.Unknown)
            {
                // The type is taken from the new path. Unknown means its attributes could not be
                // read, and in that case nothing is produced, not even the deletions for the old
                // path.
                return new();
            }

            // folder object
            if (objType == ObjectTypes.Folder)
            {
                List<DataRequest> dataRequests = new();
                // CurrentCultureIgnoreCase makes a rename from "Docs" to "docs" count as
                // unchanged, so the old hierarchy is kept and only the folder is set back to
                // "Active".
                if (!watcherEvent.FullPath.Equals(watcherEvent.OldFullPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The old-path requests come first in the list, ahead of the activation and
                    // scan requests for the new path.
                    dataRequests.AddRange(_updateFolderHierarchy.GenerateRequests(projectData, watcherEvent.OldFullPath, "Deleted"));
                    dataRequests.AddRange(_updateFileHierarchy.GenerateRequests(projectData, watcherEvent.OldFullPath, "Deleted"));
                    if (!_checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                    {
                        dataRequests.AddRange(_updateFolder.GenerateRequests(projectData, watcherEvent.FullPath, "Active"));
                    }
                }
                else
                {
                    if (!_checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                    {
                        dataRequests.AddRange(_updateFolder.GenerateRequests(projectData, watcherEvent.FullPath, "Active"));
                    }
                }
                // Requests for subfolders and files are built from the new location after every
                // folder rename that is not excluded, including renames that only change case.
                if (!_checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                {
                    dataRequests.AddRange(_subFolders.GenerateRequests(projectData, watcherEvent.FullPath, exclusionRules));
                    dataRequests.AddRange(_subFiles.GenerateRequests(projectData, watcherEvent.FullPath, exclusionRules));
                }
                return dataRequests;
            }

            // file object
            if (File.Exists(watcherEvent.FullPath))
            {
                // Any exception from reading file info other than PathTooLongException is rethrown
                // unchanged.
                try
                {
                    var fileInfo = new FileInfo(watcherEvent.FullPath);
                    // The same UTC last write time goes to both the update and the create
                    // generators.
                    var lastModified = fileInfo.LastWriteTimeUtc;

                    List<DataRequest> dataRequests = new();
                    if (!watcherEvent.FullPath.Equals(watcherEvent.OldFullPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The old record is deleted even when the new path is excluded, so
                        // renaming a file into an excluded location removes its entry.
                        dataRequests.AddRange(_deleteFile.GenerateRequests(projectData, watcherEvent.OldFullPath));
                        if (!_checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                        {
                            dataRequests.AddRange(_updateFile.GenerateRequests(projectData, watcherEvent.FullPath, lastModified));
                            dataRequests.AddRange(_createFile.GenerateRequests(projectData, watcherEvent.FullPath, lastModified));
                        }
                    }
                    else
                    {
                        // A same-path rename, one that only changes case, skips the exclusion
                        // check and produces only update requests.
                        dataRequests.AddRange(_updateFile.GenerateRequests(projectData, watcherEvent.FullPath, lastModified));
                    }
                    return dataRequests;
                }
                catch (System.IO.PathTooLongException)
                {
                    // ignore long path exceptions
                }
                catch
                {
                    throw;
                }
            }
            // Reached when the file no longer exists at the new path, or when its path was too
            // long. Both cases give an empty list.
            return new();
        }
        catch
        {
            throw;
        }
    }
}
