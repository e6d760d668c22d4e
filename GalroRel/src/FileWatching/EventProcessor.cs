/*
 * Collects file-watcher events from a shared concurrent queue on each call, but acts on them only
 * after the queue has stayed quiet for a set number of calls. Pending events are kept in an
 * instance list between calls, and suspended-time filtering runs on every call. When a batch has
 * settled, it is cut down to the last event per path and each event goes to the handler for its
 * type. All resulting requests are then executed together. Process has to be called again and
 * again, with the same queue, for a batch ever to run.
 */
using GalroRel.Models;
using System.Collections.Concurrent;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.FileWatching
{
    internal class EventProcessor : IEventProcessor
    {
        private readonly IEventRemoveSuspended _eventRemoveSuspended;
        private readonly IEventChanged _eventChanged;
        private readonly IEventCreated _eventCreated;
        private readonly IEventDeleted _eventDeleted;
        private readonly IEventRenamed _eventRenamed;
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds events between calls. It is cleared only after a batch has executed, so if a batch
        /// throws, its events stay here and are tried again later.
        /// </summary>
        private List<WatcherEvent> _pendingEvents;
        /// <summary>
        /// Counts how many calls in a row dequeued nothing, and a batch runs when it equals
        /// NoEventCycles. Example: events arrive on call 1 (counter 0), calls 2 and 3 find none (1,
        /// then 2), so call 3 processes the batch.
        /// </summary>
        private int _noEventCounter;
        private const int NoEventCycles = 2;

        public EventProcessor(IEventRemoveSuspended _eventRemoveSuspended, IEventChanged _eventChanged, IEventCreated _eventCreated, IEventDeleted _eventDeleted, IEventRenamed _eventRenamed, IDataAccessor _dataAccessor, ILogger _logger)
        {
            this._eventRemoveSuspended = _eventRemoveSuspended;
            this._eventChanged = _eventChanged;
            this._eventCreated = _eventCreated;
            this._eventDeleted = _eventDeleted;
            this._eventRenamed = _eventRenamed;
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
            _pendingEvents = new();
        }

        public bool Process(ProjectData projectData, ConcurrentQueue<WatcherEvent> eventQueue, ExclusionRules exclusionRules)
        {
            try
            {
                // dequeue any new events
                bool hasEvents = false;
                while (eventQueue.TryDequeue(out WatcherEvent? queuedEvent))
                {
                    // Null items are skipped and do not count as activity, so they neither reset
                    // the counter nor join the pending list.
                    if (queuedEvent is not null)
                    {
                        hasEvents = true;
                        _pendingEvents.Add(queuedEvent);
                    }
                }
                if (hasEvents)
                {
                    _noEventCounter = 0;
                }
                else
                {
                    // With nothing arriving, the counter keeps climbing past NoEventCycles, so the
                    // equality test stays false until new events reset it to 0.
                    _noEventCounter += 1;
                }

                // remove suspended events
                _eventRemoveSuspended.RemoveItems(projectData, _pendingEvents);

                // if no new events found for specified number of cycles, process the pending events
                if (_noEventCounter == NoEventCycles && _pendingEvents.Count > 0)
                {
                    // reset the event cycle counter
                    _noEventCounter = 0;

                    // group pending events, to prevent multiple events for same file
                    List<DataRequest> dataRequests = new List<DataRequest>();
                    // GroupBy matches exact, case-sensitive path strings and keeps groups in the
                    // order each path first appeared. LastOrDefault then takes the latest event in
                    // each group. Example: Created, Changed, Deleted for a.txt leaves only
                    // Deleted, while "A.txt" and "a.txt" stay separate groups.
                    foreach(var watcherEvent in _pendingEvents.GroupBy(e => e.FullPath).Select(e => e.LastOrDefault()).ToList())
                    {
                        if(watcherEvent is not null)
                        {
                            switch (watcherEvent.EventType)
                            {
                                // A Changed event runs the created handler and then the changed
                                // handler, and both sets of requests go into the same batch. Event
                                // types with no case here add nothing.
                                case WatcherEvent.EventTypes.Changed:
                                    dataRequests.AddRange(_eventCreated.ProcessEvent(projectData, watcherEvent, exclusionRules));
                                    dataRequests.AddRange(_eventChanged.ProcessEvent(projectData, watcherEvent, exclusionRules));
                                    break;
                                case WatcherEvent.EventTypes.Created:
                                    dataRequests.AddRange(_eventCreated.ProcessEvent(projectData, watcherEvent, exclusionRules));
                                    break;
                                case WatcherEvent.EventTypes.Deleted:
                                    dataRequests.AddRange(_eventDeleted.ProcessEvent(projectData, watcherEvent, exclusionRules));
                                    break;
                                case WatcherEvent.EventTypes.Renamed:
                                    dataRequests.AddRange(_eventRenamed.ProcessEvent(projectData, watcherEvent, exclusionRules));
                                    break;
                            }
                        }
                    }

                    // execute data requests
                    _dataAccessor.Execute(dataRequests, "");

                    // reset pending events
                    _pendingEvents.Clear();

                    // Returns true only when a batch was executed and the pending list cleared.
                    // Quiet calls, calls still waiting for events to settle, and failures all
                    // return false.
                    return true;
                }
            }
            catch
            {
                // The counter was already reset before dispatch. So a batch that throws is retried
                // only after another NoEventCycles quiet calls, together with any events that
                // arrived in the meantime.
                try
                {
                    // A failure while logging is swallowed, so Process still returns false instead
                    // of throwing.
                    _logger.Log($"Error processing watcher events for project");
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
