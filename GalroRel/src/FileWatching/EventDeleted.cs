/*
 * Turns one deletion event into a list of data requests but does not execute them. If the path
 * passes the exclusion check, it collects three sets of requests for that path, in this order: the
 * folder hierarchy marked "Deleted", the file hierarchy marked "Deleted", and the requests from
 * the file-delete generator. The path is never looked up on disk, and the caller runs the combined
 * list.
 */
using GalroRel.Models;
using LorraLix.DataAccess;

namespace GalroRel.FileWatching
{
    internal class EventDeleted : IEventDeleted
    {
        private readonly ICheckExcluded _checkExcluded;
        private readonly IDataRequestUpdateFileHierarchy _updateFileHierarchy;
        private readonly IDataRequestUpdateFolderHierarchy _updateFolderHierarchy;
        private readonly IDataRequestDeleteFile _deleteFile;

        public EventDeleted(ICheckExcluded _checkExcluded,
            IDataRequestUpdateFileHierarchy _updateFileHierarchy,
            IDataRequestUpdateFolderHierarchy _updateFolderHierarchy,
            IDataRequestDeleteFile _deleteFile)
        {
            this._checkExcluded = _checkExcluded;
            this._updateFileHierarchy = _updateFileHierarchy;
            this._updateFolderHierarchy = _updateFolderHierarchy;
            this._deleteFile = _deleteFile;
        }

        public List<DataRequest> ProcessEvent(ProjectData projectData, WatcherEvent watcherEvent, ExclusionRules exclusionRules)
        {
            try
            {
                // check excluded
                if (_checkExcluded.IsExcluded(watcherEvent.FullPath, exclusionRules))
                {
                    // An excluded path returns an empty list rather than null, so callers can pass
                    // the result straight to AddRange.
                    return new List<DataRequest>();
                }
                // create requests
                List<DataRequest> dataRequests = new List<DataRequest>();

                // set deleted
                dataRequests.AddRange(_updateFolderHierarchy.GenerateRequests(projectData, watcherEvent.FullPath, "Deleted"));
                // All three generators get the same full path, so one event is handled the same
                // way whether the path was a folder or a file.
                dataRequests.AddRange(_updateFileHierarchy.GenerateRequests(projectData, watcherEvent.FullPath, "Deleted"));
                dataRequests.AddRange(_deleteFile.GenerateRequests(projectData, watcherEvent.FullPath));

                // return requests
                return dataRequests;
            }
            catch
            {
                throw;
            }
        }
    }
}
