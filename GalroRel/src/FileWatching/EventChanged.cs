/*
 * Handles a change event for a single file by returning its update request, using the file's
 * current UTC last write time. Folders, paths of unknown type, excluded paths and files that no
 * longer exist produce an empty list. No create request is built, so a file without a stored row
 * is left unchanged.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Entry point for processing an event
    /// </summary>
    internal class EventChanged : IEventChanged
    {
        private readonly IGetObjectType getObjectType;
        private readonly ICheckExcluded checkExcluded;
        private readonly IDataRequestUpdateFile updateFile;

        public EventChanged(IGetObjectType _getObjectType, ICheckExcluded _checkExcluded, IDataRequestUpdateFile _updateFile)
        {
            getObjectType = _getObjectType;
            checkExcluded = _checkExcluded;
            updateFile = _updateFile;
        }
        public List<DataRequest> ProcessEvent(ProjectData projectData, WatcherEvent watcherEvent, ExclusionRules exclusionRules)
        {
            try
            {
                // The type is checked before the exclusion rules, so a folder event is dropped
                // without consulting them.
                ObjectTypes thisObject = getObjectType.GetType(watcherEvent.FullPath);

                if (thisObject == ObjectTypes.Folder || thisObject == ObjectTypes.Unknown)
                {
                    //--Don't care
                    return new List<DataRequest>();
                }

                if (checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                {
                    //--Don't care
                    return new List<DataRequest>();
                }

                //--Check to see if the file still exists
                if (File.Exists(watcherEvent.FullPath))
                {
                    // A path too long for FileInfo falls through to the empty list, and every
                    // other exception is rethrown to the caller.
                    try
                    {
                        FileInfo thisFileInfo = new FileInfo(watcherEvent.FullPath);
                        return updateFile.GenerateRequests(projectData, watcherEvent.FullPath, thisFileInfo.LastWriteTimeUtc);
                    }
                    catch (PathTooLongException)
                    {
                    }
                    catch
                    {
                        throw;
                    }
                }

                //--File disappeared or error...ignore
                return new List<DataRequest>();
            }

            catch
            {
                throw;
            }
        }
    }
}
