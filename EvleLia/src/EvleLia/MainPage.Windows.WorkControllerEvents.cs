/*
 * Turns events raised by the work controller into queued items, then drains the upload/download
 * queue on a background thread that updates project amounts and the list of active transfers.
 * Setup subscribes three listeners to the controller and starts five worker threads, each running
 * one Process loop. The listeners only test each event's type and enqueue it, so the raising
 * thread does not wait for UI-side work. Dispose unsubscribes and then joins the threads; the
 * upload/download loop ends only once _doProcess turns false, so Join waits until then.
 */
using System.Collections.Concurrent;
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using GalmeFen;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Transfers;
using ZenvoLix.Transfer.Models;
using LorraLix.Logging;
using LorraLix.Models;
using GalroRel;
using GalroRel.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        private void ProcessUploadDownloadEvents()
        {
            try
            {
                while (_doProcess)
                {
                    //get the original full in it's order list
                    var tempEventsList = new List<UploadDownloadEventArgs>();
                    // Drain everything queued so far into a local list, in arrival order, so
                    // events enqueued during processing wait for the next pass; null entries are
                    // dropped.
                    while (_uploadDownloadEventQueue.TryDequeue(out UploadDownloadEventArgs? thisEvent))
                    {
                        if (thisEvent != null)
                        {
                            tempEventsList.Add(thisEvent);
                        }
                    }

                    //now send property update but at the end of this group for each specific item
                    var todoUploadItems = tempEventsList.GroupBy(e => e.ProjectUserToken).Select(e => e.LastOrDefault()).ToList();
                    // GroupBy keeps each group's elements in their original order, so
                    // LastOrDefault picks the newest event per token; e.g. A(up 5), B(up 3), A(up
                    // 0) reduces to A(up 0) and B(up 3).
                    foreach (var currEvent in todoUploadItems)
                    {
                        if (currEvent != null)
                        {
                            // -1 marks an amount the event did not report, so a null amount leaves
                            // the project's stored value unchanged.
                            long upAmt = -1;
                            if (currEvent.UploadAmount != null)
                            {
                                upAmt = (long)currEvent.UploadAmount;

                            }

                            long downAmt = -1;
                            if (currEvent.DownloadAmount != null)
                            {
                                downAmt = (long)currEvent.DownloadAmount;
                            }

                            // The transfer entry is looked up first and may be null; it is created
                            // below only when there is something to show.
                            var existingUSItem = UploadDownloadAvailable.FirstOrDefault(updown => updown.ProjectUserToken == currEvent.ProjectUserToken);

                            //find it in the projects list
                            var projectItem = ProjectData.FirstOrDefault(project => project.ProjectUserToken == currEvent.ProjectUserToken);
                            // An event whose token matches no project is discarded without
                            // touching any list.
                            if (projectItem != null)
                            {
                                //set amounts
                                if (upAmt != -1)
                                {
                                    // Project amounts are written before any skip or removal
                                    // below, so the project always reflects the latest reported
                                    // value.
                                    projectItem.UploadAmount = upAmt;
                                }

                                if (downAmt != -1)
                                {
                                    projectItem.DownloadAmount = downAmt;
                                }

                                //make sure there is a representation, just in case
                                if (existingUSItem == null)
                                {
                                    //if there are no values in this obj, move on
                                    if (upAmt <= 0
                                        && downAmt <= 0)
                                    {
                                        // Both amounts zero or unreported, with no existing entry,
                                        // means there is nothing to display, so no entry is
                                        // created.
                                        continue;
                                    }
                                    else
                                    {
                                        // The new entry then receives the amounts through
                                        // SetUploadAmount and SetDownloadAmount below.
                                        existingUSItem = AddUpdloadDownloadAvailable(projectItem);
                                    }
                                }
                                else
                                {
                                    //if up/down is 0 and existinguseritem amt is 0 too, it's transfer done, remove it if there is nothing preventing a remove
                                    if (upAmt <= 0
                                        && downAmt <= 0
                                        && existingUSItem.UploadData.TransferAmount == 0
                                        && existingUSItem.DownloadData.TransferAmount == 0)
                                    {
                                        // By operator precedence the CriticalError test belongs
                                        // only to the second alternative. Example: upAmt 0,
                                        // downAmt -1, both TransferAmount 0 and
                                        // DownloadData.Amount 0 satisfy the first alternative, so
                                        // the entry is removed.
                                        if ((upAmt == 0 && existingUSItem.DownloadData.Amount == 0)
                                            || (downAmt == 0 && existingUSItem.UploadData.Amount == 0
                                                && !existingUSItem.CriticalError))
                                        {
                                            // Continue skips the Set calls, so a removed entry is
                                            // not updated afterwards.
                                            UploadDownloadAvailable.Remove(existingUSItem);
                                            continue;
                                        }
                                    }
                                }

                                // Only reported amounts (zero or more) are pushed to the entry;
                                // the -1 sentinel is skipped.
                                if (upAmt >= 0)
                                {
                                    existingUSItem?.SetUploadAmount(upAmt);
                                }

                                if (downAmt >= 0)
                                {
                                    existingUSItem?.SetDownloadAmount(downAmt);
                                }
                            }
                        }
                    }

                    //sleep for just a little, but process faster if possible
                    for (int i = 0; i < ProcessingSleepSteps; i++)
                    {
                        // The wait is split into ProcessingSleepSteps sleeps of
                        // ProcessingSleepSteps milliseconds each; if it were 10, that is ten 10 ms
                        // naps, with _doProcess checked after each so shutdown is not held up by
                        // the full pause.
                        Thread.Sleep(ProcessingSleepSteps);
                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                } //end while

            }
            catch
            {
                // Any exception leaves the loop and propagates out of the thread method, ending
                // this processing thread.
                throw;
            }
        }


        private void SetupWorkControllerEvents()
        {
            try
            {
                // Without a controller nothing is subscribed and no thread is started, so the
                // queues stay empty.
                if (_workController == null)
                {
                    return;
                }

                // Listeners are attached before the threads start; events arriving earlier simply
                // wait in their queues.
                _workController.FileWatchEvent += FileWatcherEventListener;
                _workController.RealtimeDataEvent += RealtimeDataEventListener;
                _workController.TransferProcessEvent += TransferEventListener;

                //start the process loop
                _transferEventProcessThread = new Thread(new ThreadStart(ProcessTransferEvents));
                // Each thread drains its own queue, so the five kinds of work proceed
                // independently of each other.
                _transferEventProcessThread.Start();
                _uploadDownloadEventProcessThread = new Thread(new ThreadStart(ProcessUploadDownloadEvents));
                _uploadDownloadEventProcessThread.Start();
                _projectUserEventProcessThread = new Thread(new ThreadStart(ProcessProjectUserEvents));
                _projectUserEventProcessThread.Start();
                _fullCheckEventProcessThread = new Thread(new ThreadStart(ProcessFullCheckEvents));
                _fullCheckEventProcessThread.Start();
                _realtimeEventProcessThread = new Thread(new ThreadStart(ProcessRealtimeEvents));
                _realtimeEventProcessThread.Start();
            }
            catch
            {
                throw;
            }
        }

        private void DisposeWorkControllerEvents()
        {
            try
            {
                if (_workController == null)
                {
                    return;
                }

                // Unsubscribing first stops new events from being queued while the threads are
                // winding down.
                _workController.FileWatchEvent -= FileWatcherEventListener;
                _workController.RealtimeDataEvent -= RealtimeDataEventListener;
                _workController.TransferProcessEvent -= TransferEventListener;

                //wait for the process thread to end
                _transferEventProcessThread?.Join();
                // Each Join blocks until its loop returns, which requires _doProcess to be false
                // already, or this call does not return.
                _uploadDownloadEventProcessThread?.Join();
                _projectUserEventProcessThread?.Join();
                _fullCheckEventProcessThread?.Join();
                _realtimeEventProcessThread?.Join();
            }
            catch
            {
                throw;
            }


        }

        /// <summary>
        /// File watch events are routed by type to the upload/download or full check queue; any
        /// other type is ignored.
        /// </summary>
        private void FileWatcherEventListener(object? sender, EventArgs e)
        {
            try
            {
                //put the event into the queue and move on, it will be processed on the processevent thread
                UploadDownloadEventArgs? uploadDownloadEvent = e as UploadDownloadEventArgs;
                if (uploadDownloadEvent != null)
                {
                    // Returning after the first match stops the remaining type tests, so the event
                    // goes to one queue only.
                    _uploadDownloadEventQueue.Enqueue(uploadDownloadEvent);
                    return;
                }

                FullCheckEventArgs? fullCheckEvent = e as FullCheckEventArgs;
                if (fullCheckEvent != null)
                {
                    _fullCheckEventQueue.Enqueue(fullCheckEvent);
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed, so this listener never throws back into
                // the code that raised the event.
                try
                {
                    _logger?.Log($"Error handling filewatcher event. {ex.Message}");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Realtime events are tested in the order upload/download, project user, realtime data;
        /// the first match decides the queue, and any other type is dropped.
        /// </summary>
        private void RealtimeDataEventListener(object? sender, EventArgs e)
        {
            try
            {
                //put the event into the queue and move on, it will be processed on the processevent thread
                UploadDownloadEventArgs? uploadDownloadEvent = e as UploadDownloadEventArgs;
                if (uploadDownloadEvent != null)
                {
                    _uploadDownloadEventQueue.Enqueue(uploadDownloadEvent);
                    return;
                }

                ProjectUserEventArgs? projectUsereEvent = e as ProjectUserEventArgs;
                if (projectUsereEvent != null)
                {
                    _projectUserEventQueue.Enqueue(projectUsereEvent);
                    return;
                }

                RealtimeDataEventArgs? realtimeEvent = e as RealtimeDataEventArgs;
                if (realtimeEvent != null)
                {
                    _realtimeEventQueue.Enqueue(realtimeEvent);
                    return;
                }
            }
            catch (Exception ex)
            {
                // As with the file watch listener, a logging error is swallowed so the event
                // source is never interrupted.
                try
                {
                    _logger?.Log($"Error handling realtime event. {ex.Message}");
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Only FileTransferStatusArgs are queued for the transfer thread; other event types are
        /// ignored.
        /// </summary>
        private void TransferEventListener(object? sender, EventArgs e)
        {
            try
            {
                //put the event into the queue and move on, it will be processed on the processevent thread
                FileTransferStatusArgs? statusEvent = e as FileTransferStatusArgs;
                if (statusEvent != null)
                {
                    _transferEventQueue.Enqueue(statusEvent);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Logging is best effort; a null logger skips it and a logging exception is
                    // swallowed by the catch below.
                    _logger?.Log($"Error handling transfer event. {ex.Message}");
                }
                catch
                {
                }
            }
        }
    }
}
