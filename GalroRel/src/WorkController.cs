/*
 * Ties together four managers and re-raises the events of three of them through its own events.
 * Setup subscribes to those events before starting the managers in a fixed order. Dispose
 * unsubscribes first, then disposes the managers in that same order. Each outward event has its
 * own lock for subscription changes.
 */
using System;
using LorraLix.Models;

namespace GalroRel
{
    internal class WorkController : IWorkController
    {
        private FileWatching.IProjectWatchManager _fileWatchManager;
        private RealtimeSync.IRealtimeManager _realtimeManager;
        private Transfer.ITransferManager _transferManager;
        private RemoveProject.IRemoveProjectManager _removeProjectManager;

        /// <summary>
        /// There is one lock per event, so changing the subscribers of one event never waits on
        /// another.
        /// </summary>
        private readonly object _objectFileLock;
        private readonly object _objectRealtimeLock;
        private readonly object _objectTransferLock;

        public WorkController(
            FileWatching.IProjectWatchManager _fileWatchManager,
            RealtimeSync.IRealtimeManager _realtimeManager,
            Transfer.ITransferManager _transferManager,
            RemoveProject.IRemoveProjectManager _removeProjectManager)
        {
            this._fileWatchManager = _fileWatchManager;
            this._realtimeManager = _realtimeManager;
            this._transferManager = _transferManager;
            this._removeProjectManager = _removeProjectManager;

            _objectFileLock = new object();
            _objectRealtimeLock = new object();
            _objectTransferLock = new object();
        }

        private event EventHandler FileWatchEvent;
        private event EventHandler RealtimeDataEvent;
        private event EventHandler TransferProcessEvent;

        event EventHandler IWorkController.FileWatchEvent
        {
            add
            {
                lock (_objectFileLock)
                {
                    FileWatchEvent += value;
                }
            }
            remove
            {
                lock (_objectFileLock)
                {
                    FileWatchEvent -= value;
                }
            }
        }

        event EventHandler IWorkController.RealtimeDataEvent
        {
            add
            {
                lock (_objectRealtimeLock)
                {
                    RealtimeDataEvent += value;
                }
            }
            remove
            {
                lock (_objectRealtimeLock)
                {
                    RealtimeDataEvent -= value;
                }
            }
        }

        event EventHandler IWorkController.TransferProcessEvent
        {
            add
            {
                lock (_objectTransferLock)
                {
                    TransferProcessEvent += value;
                }
            }
            remove
            {
                lock (_objectTransferLock)
                {
                    TransferProcessEvent -= value;
                }
            }
        }

        public void Setup(Settings settings)
        {
            // Subscribing before Setup means events raised as soon as a manager starts, such as
            // those from the transfer thread, are already forwarded.
            _fileWatchManager.FileWatchEvent += new EventHandler(FileWatcherEvent);
            _realtimeManager.RealtimeDataEvent += new EventHandler(RealtimeDataProcessEvent);
            _transferManager.TransferProcessEvent += new EventHandler(TransferProcessingEvent);

            _fileWatchManager.Setup();
            // Settings reach only the realtime and transfer managers.
            _realtimeManager.Setup(settings);
            _transferManager.Setup(settings);
            _removeProjectManager.Setup();
        }

        public void Dispose()
        {
            // Unsubscribing first means nothing is forwarded while the managers shut down.
            _fileWatchManager.FileWatchEvent -= new EventHandler(FileWatcherEvent);
            _realtimeManager.RealtimeDataEvent -= new EventHandler(RealtimeDataProcessEvent);
            _transferManager.TransferProcessEvent -= new EventHandler(TransferProcessingEvent);

            _fileWatchManager.Dispose();
            _realtimeManager.Dispose();
            // The transfer manager's Dispose joins its worker thread, so this call can block until
            // that thread's current pass ends.
            _transferManager.Dispose();
            _removeProjectManager.Dispose();
        }

        /// <summary>
        /// Forwards the original sender and arguments, so subscribers see the inner manager, or a
        /// running transfer, as sender rather than this controller.
        /// </summary>
        private void FileWatcherEvent(object sender, EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            FileWatchEvent?.Invoke(sender, e);
        }

        private void RealtimeDataProcessEvent(object sender, EventArgs e)
        {
            RealtimeDataEvent?.Invoke(sender, e);
        }

        private void TransferProcessingEvent(object sender, EventArgs _e)
        {
            TransferProcessEvent?.Invoke(sender, _e);
        }
    }
}
