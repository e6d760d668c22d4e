/*
 * Handles a creation event by building database requests for a new folder tree or a single file.
 * Exclusion rules are checked before the type, and unknown types are ignored. For a folder it
 * returns the folder's own requests, then those for every non-excluded subfolder, then create and
 * update requests for every non-excluded file beneath it. For a file it returns its create
 * requests followed by its update request.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Entry point for processing an event
    /// </summary>
    internal class EventCreated : IEventCreated
    {
        private readonly IGetObjectType getObjectType;
        private readonly ICheckExcluded checkExcluded;

        private readonly IDataRequestCreateFile createFile;
        private readonly IDataRequestUpdateFolder updateFolder;
        private readonly IDataRequestUpdateFile updateFile;
        private readonly IDataRequestSubFolders subFolders;
        private readonly IDataRequestSubFiles subFiles;


        public EventCreated(IGetObjectType _getObjectType, ICheckExcluded _checkExcluded, IDataRequestCreateFile _createFile, IDataRequestUpdateFolder _updateFolder, IDataRequestUpdateFile _updateFile, IDataRequestSubFolders _subFolders, IDataRequestSubFiles _subFiles)
        {
            getObjectType = _getObjectType;
            checkExcluded = _checkExcluded;
            createFile = _createFile;
            updateFolder = _updateFolder;
            updateFile = _updateFile;
            subFolders = _subFolders;
            subFiles = _subFiles;
        }
        public List<DataRequest> ProcessEvent(ProjectData projectData, WatcherEvent watcherEvent, ExclusionRules exclusionRules)
        {
            if (checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
            {
                //--Don't care
                return new List<DataRequest>();
            }

            ObjectTypes thisObject = getObjectType.GetType(watcherEvent.FullPath);

            if (thisObject == ObjectTypes.Unknown)
            {
                //--Don't care
                return new List<DataRequest>();
            }

            //--Event was a folder
            if (thisObject == ObjectTypes.Folder)
            {
                // Folder requests are placed ahead of file requests because the file update query
                // finds files by joining on folder rows, so those rows exist first if the list is
                // run in order.
                List<DataRequest> folderInserts = updateFolder.GenerateRequests(projectData, watcherEvent.FullPath, "Active");
                folderInserts.AddRange(subFolders.GenerateRequests(projectData, watcherEvent.FullPath, exclusionRules));
                folderInserts.AddRange(subFiles.GenerateRequests(projectData, watcherEvent.FullPath, exclusionRules));

                return folderInserts;
            }

            //--Event was a file
            if (File.Exists(watcherEvent.FullPath))
            {
                // Create requests come before the update so that the update, which only touches
                // existing rows, can find the file's row. For a file recorded as Deleted, the
                // update sets the row back to Active.
                try
                {
                    FileInfo thisFileInfo = new FileInfo(watcherEvent.FullPath);

                    List<DataRequest> fileInserts = new List<DataRequest>();

                    //--Build the Create Requests
                    fileInserts.AddRange(createFile.GenerateRequests(projectData, watcherEvent.FullPath, thisFileInfo.LastWriteTimeUtc));

                    //--Build the update requests
                    fileInserts.AddRange(updateFile.GenerateRequests(projectData, watcherEvent.FullPath, thisFileInfo.LastWriteTimeUtc));

                    return fileInserts;
                }
                catch(PathTooLongException)
                {
                }
                catch
                {
                    // Only PathTooLongException is swallowed and leads to the empty list, while
                    // every other failure reaches the caller.
                    throw;
                }
            }

            //--File disappeared or error...ignore
            return new List<DataRequest>();
        }
    }
}
