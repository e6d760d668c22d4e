/*
 * Runs the realtime processor repeatedly on a background thread until disposed, and relays the
 * processor's realtime notifications to this object's subscribers. Setup attaches the relay,
 * starts the processor and launches the loop. Each pass calls Process and logs any exception so
 * the loop keeps going, then waits in short steps so a stop request is noticed quickly. Dispose
 * clears the flag, joins the thread, and only then detaches from and disposes the processor.
 */
using LorraLix.Exceptions;
using LorraLix.Logging;
using LorraLix.Models;
using LorraLix.Threading;

namespace GalroRel.RealtimeSync
{
    internal class RealtimeManager : IRealtimeManager
    {
        private readonly IRealtimeProcessor _realtimeProcessor;
        private readonly IThreadSleeper _threadSleeper;
        private readonly ILogger _logger;

        private Thread? _realtimeThread;
        /// <summary>
        /// Loop flag, written by Setup and Dispose and read by the worker thread between steps.
        /// </summary>
        private bool _doProcess;

        /// <summary>
        /// The wait between passes is 1000 calls of Sleep(10), checking the stop flag after each
        /// one.
        /// </summary>
        private const int SleepSteps = 1000;

        /// <summary>
        /// Guards only the adding and removing of subscribers to the relayed event.
        /// </summary>
        private readonly object _objectRealtimeLock;

        public RealtimeManager(
            IRealtimeProcessor _realtimeProcessor,
            IThreadSleeper _threadSleeper,
            ILogger _logger
        ) {
            this._realtimeProcessor = _realtimeProcessor;
            this._threadSleeper = _threadSleeper;
            this._logger = _logger;

            this._doProcess = true;

            this._objectRealtimeLock = new object();
        }

        private event EventHandler? RealtimeDataEvent;
        event EventHandler? IRealtimeManager.RealtimeDataEvent {
            add {
                lock (this._objectRealtimeLock) {
                    this.RealtimeDataEvent += value;
                }
            }
            remove {
                lock (this._objectRealtimeLock) {
                    this.RealtimeDataEvent -= value;
                }
            }
        }
        
        public void Setup(Settings settings) {
            // Sets the flag back to true so that Setup after an earlier Dispose starts a loop that
            // runs.
            this._doProcess = true;
            this._realtimeProcessor.RealtimeDataEvent += this.RealtimeDataProcessEvent;
            this._realtimeProcessor.Setup();

            this._realtimeThread = new Thread(() => {
                this.Process(settings);
            });
            // A background thread does not keep the process alive on its own.
            this._realtimeThread.IsBackground = true;
            this._realtimeThread.Start();
        }

        private void Process(Settings settings) {
            while (this._doProcess) {
                try {
                    // An exception here is caught and does not stop the loop; the next pass starts
                    // after the usual wait.
                    this._realtimeProcessor.Process(settings);
                }
                catch (Exception e) {
                    try {
                        if (!PelmerexExceptionChecker.IsPelmerexException(e)) this._logger.Log("Error processing realtime data. " + e.Message + "; " + e.StackTrace);
                    } catch { }
                }

                // Splitting the wait means Dispose only waits through one short sleep plus any
                // Process call already running, rather than the full 1000-step wait.
                for (int step = 0; step < SleepSteps; ++step) {
                    this._threadSleeper.Sleep(10);
                    if (!this._doProcess) break;
                }
            }
        }

        public void Dispose() {
            this._doProcess = false;
            // The join waits for an in-progress Process call to finish, so the processor is never
            // disposed while it is still running.
            if (this._realtimeThread != null && this._realtimeThread.IsAlive) this._realtimeThread.Join();

            this._realtimeProcessor.RealtimeDataEvent -= this.RealtimeDataProcessEvent;
            this._realtimeProcessor.Dispose();
        }

        /// <summary>
        /// Forwards the processor's own sender and arguments unchanged.
        /// </summary>
        private void RealtimeDataProcessEvent(object? sender, EventArgs e) {
            this.RealtimeDataEvent?.Invoke(sender, e);
        }
    }
}
