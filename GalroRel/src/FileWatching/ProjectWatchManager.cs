using Microsoft.Extensions.DependencyInjection;
using LorraLix.Threading;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Watches folders of registered projects and their local path.
    /// Raises events when changes are rated severe enough to react to.
    /// </summary>
    internal class ProjectWatchManager : IProjectWatchManager
    {
        private readonly IRetrieveWatcherProjects _retrieveWatcherPaths;
        private readonly IThreadSleeper _threadSleeper;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// List of the current projects being watched.
        /// </summary>
        private readonly List<IProjectWatcher> _activeWatchers;

        /// <summary>
        /// Thread to handle refreshing which projects to watch at an intervals 
        /// </summary>
        private Thread? _projectWatchThread;
        /// <summary>
        /// Do we use this process to monitor the projects?
        /// </summary>
        private bool _doProcess;
        /// <summary>
        /// How many steps should we sleep between checks?
        /// </summary>
        private const int SleepSteps = 1000;

        /// <summary>
        /// Lock Object for multiple threads
        /// </summary>
        private readonly object _objectLock;

        /// <summary>
        /// Initialize 
        /// </summary>
        public ProjectWatchManager(IRetrieveWatcherProjects _retrieveWatcherPaths, IThreadSleeper _threadSleeper, IServiceProvider _serviceProvider)
        {
            this._retrieveWatcherPaths = _retrieveWatcherPaths;
            this._threadSleeper = _threadSleeper;
            this._serviceProvider = _serviceProvider;

            _activeWatchers = [];
            _doProcess = true;

            _objectLock = new object();
        }

        /// <summary>
        /// Contains information about the events for the project being watched
        /// </summary>
        private event EventHandler? FileWatchEvent;
        /// <summary>
        /// Explicit interface event; add and remove share _objectLock with subscriptions made from
        /// other threads.
        /// </summary>
        event EventHandler? IProjectWatchManager.FileWatchEvent
        {
            add
            {
                lock (_objectLock)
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
        /// Handles the event for processing a filewatcher event
        /// </summary>
        /// <param name="sender">Does nothing; just needed for event handler method</param>
        /// <param name="e">Does nothing; just needed for event handler method</param>
        private void FileWatcherEvent(object? sender, EventArgs e)
        {
            // Relays each watcher's event unchanged, keeping the original watcher as sender so
            // listeners can tell projects apart.
            FileWatchEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Start the thread for monitoring the projects
        /// </summary>
        public void Setup()
        {
            _doProcess = true;
            _projectWatchThread = new Thread(Process) { IsBackground = true };
            _projectWatchThread.Start();
        }

        /// <summary>
        /// Handle the monitoring initializing new watchers and destroying old watchers
        /// </summary>
        private void Process()
        {
            while (_doProcess)
            {
                try
                {
                    // Projects are matched by ProjectID only, so a changed local path for an
                    // existing ID does not recreate its watcher.
                    List<Models.ProjectData> expectedWatchers = _retrieveWatcherPaths.GetPaths();

                    List<Models.ProjectData> newWatchers = expectedWatchers
                        .Where(expected => !_activeWatchers.Any(active => active.ProjectData.ProjectID == expected.ProjectID))
                        .ToList();

                    foreach (var projectData in newWatchers)
                    {
                        // Each ProjectWatcher gets its own dependencies from the service provider;
                        // CreateInstance throws rather than returning null when it cannot build
                        // one.
                        IProjectWatcher watcher = (IProjectWatcher)ActivatorUtilities.CreateInstance(_serviceProvider, typeof(ProjectWatcher));
                        if (watcher != null)
                        {
                            // Subscribe before Setup so events raised by the new threads right
                            // away are not missed.
                            watcher.FileWatchEvent += FileWatcherEvent;
                            watcher.Setup(projectData);
                            _activeWatchers.Add(watcher);
                        }
                    }

                    // Computed after adding new watchers; they all match expectedWatchers, so they
                    // are never retired in the same pass.
                    List<IProjectWatcher> retiredWatchers = _activeWatchers
                        .Where(active => !expectedWatchers.Any(expected => active.ProjectData.ProjectID == expected.ProjectID))
                        .ToList();

                    // Iterates a copied list, since removing from _activeWatchers while
                    // enumerating it directly would throw.
                    foreach (var watcher in retiredWatchers)
                    {
                        watcher.Dispose();
                        _activeWatchers.Remove(watcher);
                    }

                    // Refreshes the project list about every 10 s, stopping within about 10 ms of
                    // Dispose.
                    for (int step = 0; step < SleepSteps; step++)
                    {
                        _threadSleeper.Sleep(10);
                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure, such as a database error from GetPaths, is logged and the refresh
                    // is tried again after the usual interval; existing watchers keep running.
                    System.Diagnostics.Trace.TraceError($"Project watch refresh failed: {ex}");
                    for (int step = 0; step < SleepSteps && _doProcess; step++)
                    {
                        _threadSleeper.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Call the disposable for each of the active watchers when trying to destroy current instance of class
        /// </summary>
        public void Dispose()
        {
            _doProcess = false;

            if (_projectWatchThread != null)
            {
                if (_projectWatchThread.IsAlive)
                {
                    // Joined first so the monitor thread can't modify _activeWatchers while it is
                    // enumerated below.
                    _projectWatchThread.Join();
                }
            }

            foreach (var watcher in _activeWatchers)
            {
                watcher.FileWatchEvent -= FileWatcherEvent;
                watcher.Dispose();
            }
        }
    }
}
