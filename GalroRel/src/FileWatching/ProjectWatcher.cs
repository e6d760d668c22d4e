using System.Collections.Concurrent;
using LorraLix.DataAccess;
using GalroRel.FullChecking;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Monitors Windows folders for changes.
    /// Raises an event when the folder change is rated high enough for severity
    /// for the parent to react to the event
    /// </summary>
    internal class ProjectWatcher : IProjectWatcher
    {
        private readonly IGetExclusionRules _getExclusionRules;
        private readonly IFullCheckScheduled _fullCheckScheduled;
        private readonly IFullCheckSetStatus _fullCheckSetStatus;
        private readonly IFullCheck _fullCheck;
        private readonly IEventProcessor _eventProcessor;
        private readonly IProjectDetailsRetriever _projectDetailsRetriever;
        private readonly LorraLix.Threading.IThreadSleeper _threadSleeper;
        private readonly LorraLix.Logging.ILogger _logger;

        /// <summary>
        /// Do we process the watcher?
        /// </summary>
        private bool _doProcess;

        /// <summary>
        /// What folders / file types should we not show
        /// </summary>
        private Models.ExclusionRules _exclusionRules;

        /// <summary>
        /// Stores the information about filesystemwatcher events
        /// </summary>
        private readonly ConcurrentQueue<Models.WatcherEvent> _eventQueue;

        /// <summary>
        /// The active filesystem watcher
        /// </summary>
        private FileSystemWatcher? _watcher;

        /// <summary>
        /// Used to stop / start connecting and disconnecting the watcher; used for if the project local path isn't available when checked
        /// </summary>
        private Thread? _connectWatcherThread;

        /// <summary>
        /// How many steps should we sleep between checks?
        /// </summary>
        private const int ConnectWatcherSleepSteps = 1000;

        /// <summary>
        /// Thread to process the eventqueue and raise events for the parent
        /// </summary>
        private Thread? _projectWatcherProcessingThread;

        /// <summary>
        /// How many steps should we sleep between checks?
        /// </summary>
        private const int ProcessingSleepSteps = 50;

        /// <summary>
        /// Lock Object for multiple threads
        /// </summary>
        private readonly object _objectLock;

        /// <summary>
        /// Only log once about the project folder not being present; becoming tiresome to log msg every second
        /// </summary>
        private bool _loggedFolderNotFoundMessage;

        /// <summary>
        /// Initialize 
        /// </summary>
        public ProjectWatcher(IGetExclusionRules _getExclusionRules, IFullCheckScheduled _fullCheckScheduled, IFullCheckSetStatus _fullCheckSetStatus, IFullCheck _fullCheck, IEventProcessor _eventProcessor, IProjectDetailsRetriever _projectDetailsRetriever, LorraLix.Threading.IThreadSleeper _threadSleeper, LorraLix.Logging.ILogger _logger)
        {
            this._getExclusionRules = _getExclusionRules;
            this._fullCheckScheduled = _fullCheckScheduled;
            this._fullCheckSetStatus = _fullCheckSetStatus;
            this._fullCheck = _fullCheck;
            this._eventProcessor = _eventProcessor;
            this._projectDetailsRetriever = _projectDetailsRetriever;
            this._threadSleeper = _threadSleeper;
            this._logger = _logger;

            // Holds empty values until Setup supplies the real project; the worker threads only
            // start in Setup, so they never see this placeholder.
            ProjectData = new Models.ProjectData(string.Empty, string.Empty, string.Empty);
            _doProcess = true;
            _exclusionRules = new Models.ExclusionRules();
            _eventQueue = [];
            _objectLock = new object();
        }

        /// <summary>
        /// Properties about the project being watched
        /// </summary>
        public Models.ProjectData ProjectData { get; private set; }

        /// <summary>
        /// Contains information about the events for the project being watched
        /// </summary>
        private event EventHandler? FileWatchEvent;
        /// <summary>
        /// Explicit interface event so subscribers attach through IProjectWatcher; add and remove
        /// share _objectLock so concurrent subscriptions from the manager thread don't race.
        /// </summary>
        event EventHandler? IProjectWatcher.FileWatchEvent
        {
            add
            {
                lock(_objectLock)
                {
                    FileWatchEvent += value;
                }
            }
            remove
            {
                lock (_objectLock)
                {
                    FileWatchEvent -= value;
                }
            }
        }

        /// <summary>
        /// Handles the event for processing a queue event
        /// </summary>
        /// <param name="sender">Does nothing; just needed for event handler method</param>
        /// <param name="e">Does nothing; just needed for event handler method</param>
        private void EventProcessorEvent(object? sender, EventArgs e)
        {
            FileWatchEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Initialize watcher, exclusion rules, and event processing thread
        /// </summary>
        /// <param name="projectData">Defined properties of project being watched</param>
        public void Setup(Models.ProjectData projectData)
        {
            ProjectData = projectData;

            try
            {
                // A failure here leaves the previous rules in place (the empty default on first
                // Setup), so watching still starts with nothing excluded.
                _exclusionRules = _getExclusionRules.GetRules(projectData);
            }
            catch (Exception ex)
            {
                try
                {
                    // Logging is wrapped so a failing logger can never stop Setup from starting
                    // the threads.
                    _logger.Log("Failed to retreive exclusion rules. " + ex.Message + "; " + ex.StackTrace);
                }
                catch { }
            }

            // Reset in case Dispose was called earlier on this instance, otherwise the new threads
            // would exit at once.
            _doProcess = true;

            _connectWatcherThread = new Thread(ConnectWatcherProcess) { IsBackground = true };
            _connectWatcherThread.Start();

            _projectWatcherProcessingThread = new Thread(ProcessProjectWatcher) { IsBackground = true };
            _projectWatcherProcessingThread.Start();
        }

        /// <summary>
        /// Clean up defined objects
        /// </summary>
        public void Dispose()
        {
            // Both worker loops poll this flag every 10 ms, so the Joins below wait at most about
            // one sleep step plus the work in progress.
            _doProcess = false;

            if (_connectWatcherThread != null)
            {
                if (_connectWatcherThread.IsAlive)
                {
                    // Join before disposing the watcher so the connect thread can't replace
                    // _watcher while it is being torn down.
                    _connectWatcherThread.Join();
                }
            }

            if (_projectWatcherProcessingThread != null)
            {
                if (_projectWatcherProcessingThread.IsAlive)
                {
                    _projectWatcherProcessingThread.Join();
                }
            }

            // Handlers are detached before Dispose so no late event enqueues into a watcher that
            // is going away.
            if (_watcher != null)
            {
                _watcher.Changed -= OnChanged;
                _watcher.Created -= OnCreated;
                _watcher.Deleted -= OnDeleted;
                _watcher.Renamed -= OnRenamed;
                _watcher.Error -= OnError;
                _watcher.Dispose();
            }
        }

        /// <summary>
        /// Connects the watcher to the project folder; disconnects if folder doesn't exist.
        /// </summary>
        private void ConnectWatcherProcess()
        {
            bool watcherConnected = false;

            // Retries roughly every 10 s (1000 steps of 10 ms) until the folder appears, and
            // afterwards checks each 10 s that it still exists.
            while (_doProcess)
            {
                if (!watcherConnected)
                {
                    try
                    {
                        // A missing folder is not an error; the loop simply tries again next
                        // round, e.g. when a removable or network drive comes back.
                        if (Directory.Exists(ProjectData.LocalPath))
                        {
                            _watcher = new FileSystemWatcher(ProjectData.LocalPath)
                            {
                                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                                IncludeSubdirectories = true,
                                EnableRaisingEvents = true
                            };

                            _watcher.Changed += OnChanged;
                            _watcher.Created += OnCreated;
                            _watcher.Deleted += OnDeleted;
                            _watcher.Renamed += OnRenamed;
                            _watcher.Error += OnError;

                            // Marks the project for a full check once a watcher attaches, since
                            // changes made while unwatched were never queued.
                            _fullCheckSetStatus.SetStatus(ProjectData, true);

                            // Cleared so a later disappearance of the folder is logged again once.
                            _loggedFolderNotFoundMessage = false;

                            watcherConnected = true;
                        }
                        else
                        {
                            if(!_loggedFolderNotFoundMessage)
                            {
                                try
                                {
                                    _logger.Log("Directory for project " + ProjectData.ProjectID + " doesn't exist. " + ProjectData.LocalPath);
                                    // Set only after a successful log call, so if logging throws
                                    // the message is attempted again next round.
                                    _loggedFolderNotFoundMessage = true;
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            _logger.Log("Failed to connect to filewatcher for project " + ProjectData.ProjectID + ". " + ex.Message);
                        }
                        catch { }
                    }
                }
                else
                {
                    // The watcher is dropped when its folder vanishes; the next round reconnects a
                    // fresh one when the folder returns.
                    if (_watcher != null && !Directory.Exists(ProjectData.LocalPath))
                    {
                        _watcher.Changed -= OnChanged;
                        _watcher.Created -= OnCreated;
                        _watcher.Deleted -= OnDeleted;
                        _watcher.Renamed -= OnRenamed;
                        _watcher.Error -= OnError;

                        _watcher.Dispose();

                        _logger.Log("Watcher disconnected for project " + ProjectData.ProjectID);

                        watcherConnected = false;
                    }
                }

                // Sleeping in 10 ms slices instead of one long sleep lets Dispose stop the thread
                // within about 10 ms.
                for(int step = 0; step < ConnectWatcherSleepSteps; step++)
                {
                    _threadSleeper.Sleep(10);
                    if (!_doProcess)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Process the events; send to parent to raise events for UI
        /// </summary>
        private void ProcessProjectWatcher()
        {
            while (_doProcess)
            {
                // A scheduled full check runs on this thread, so queued file events wait until it
                // finishes; the interface is told with a true event before and a false event
                // after.
                if (_fullCheckScheduled.IsScheduled(ProjectData))
                {
                    Models.FullCheckEventArgs fullCheckStartedEvent = new(ProjectData.ProjectUserToken, true);
                    FileWatchEvent?.Invoke(this, fullCheckStartedEvent);

                    // If Process throws, the exception is logged and the false event is still
                    // raised so the thread keeps processing the queue.
                    try
                    {
                        _fullCheck.Process(ProjectData);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            _logger.Log("Full check failed for project " + ProjectData.ProjectID + ". " + ex.Message + "; " + ex.StackTrace);
                        }
                        catch { }
                    }

                    fullCheckStartedEvent = new(ProjectData.ProjectUserToken, false);
                    FileWatchEvent?.Invoke(this, fullCheckStartedEvent);
                }

                // Events are only raised when the processor reports the queue warranted it; an
                // empty or fully excluded queue raises nothing.
                if (_eventProcessor.Process(ProjectData, _eventQueue, _exclusionRules))
                {
                    try
                    {
                        Models.UploadDownloadEventArgs UploadDownloadEvent = _projectDetailsRetriever.Retrieve(ProjectData);

                        // Uploads and downloads are reported as one project details event per
                        // processed batch, not one per file.
                        FileWatchEvent?.Invoke(this, UploadDownloadEvent);
                    }
                    catch
                    {
                        try
                        {
                            _logger.Log("Unable to retrieve project details for project " + ProjectData.ProjectID + " for raising messages.");
                        }
                        catch { }
                    }
                }

                // About 500 ms (50 steps of 10 ms) between queue passes, so events batch up in
                // that window.
                for (int step = 0; step < ProcessingSleepSteps; step++)
                {
                    _threadSleeper.Sleep(10);
                    if (!_doProcess)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the changed event for connected watcher
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // The Changed handler also fires for other change kinds on some platforms; only true
            // content changes are queued here.
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }

            _eventQueue.Enqueue(new Models.WatcherEvent(e.FullPath, string.Empty, Models.WatcherEvent.EventTypes.Changed));
        }
        /// <summary>
        /// Handles the created event for connected watcher
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            _eventQueue.Enqueue(new Models.WatcherEvent(e.FullPath, string.Empty, Models.WatcherEvent.EventTypes.Created));
        }
        /// <summary>
        /// Handles the deleted event for connected watcher
        /// </summary>
        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            _eventQueue.Enqueue(new Models.WatcherEvent(e.FullPath, string.Empty, Models.WatcherEvent.EventTypes.Deleted));
        }
        /// <summary>
        /// Handles the renamed event for connected watcher
        /// </summary>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            // Only renames carry the old path; other event types pass an empty string.
            _eventQueue.Enqueue(new Models.WatcherEvent(e.FullPath, e.OldFullPath, Models.WatcherEvent.EventTypes.Renamed));
        }
        /// <summary>
        /// Handles the error event for connected watcher
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            try
            {
                // Errors such as buffer overflow are only logged; events lost in the overflow are
                // not requeued here.
                Exception ex = e.GetException();
                _logger.Log(string.Format("Error watching file system: {0}; {1}", ProjectData.ProjectID, ex.Message));
            }
            catch { }
        }
    }
}
