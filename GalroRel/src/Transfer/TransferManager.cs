/*
 * Runs transfer work on one background thread that loops until disposed. Each pass first applies
 * pending rollbacks, stopping and waiting out any running transfer of the same sync. It then drops
 * finished transfers and, only when none is running, starts one new upload or download. Rollback,
 * completion and per-transfer events all surface through one event that is subscribed to via the
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.RollBack;
using LorraLix.Logging;
using LorraLix.Models;
using LorraLix.Threading;
using GalroRel.Models;

namespace GalroRel.Transfer
{
    internal class TransferManager : ITransferManager
    {
        private IRollBackRetriever _rollBackRetreiver;
        private IRollBackProcessor _rollBackProcessor;
        private ITransferRetriever _transferRetriever;
        private IThreadSleeper _threadSleeper;
        private ILogger _logger;
        private IServiceProvider _serviceProvider;

        private Thread _transferThread;

        /// <summary>
        /// This is the loop flag: Setup sets it, Dispose clears it, and the worker checks it
        /// between passes and during each pause.
        /// </summary>
        private bool _doProcess;

        /// <summary>
        /// Holds transfers started by the worker and not yet cleaned up; only the worker thread
        /// adds or removes entries.
        /// </summary>
        private readonly List<IPelmerexTransfer> _runningTransfers;

        /// <summary>
        /// 100 steps of 10 ms give about a one-second pause between passes, and the flag check
        /// after each step lets Dispose end the loop within one step.
        /// </summary>
        private const int SleepSteps = 100;

        private const int MaxConcurrentTransfers = 1;

        private readonly object _objectTransferLock;

        public TransferManager(
            IRollBackRetriever _rollBackRetreiver,
            IRollBackProcessor _rollBackProcessor,
            ITransferRetriever _transferRetriever,
            IThreadSleeper _threadSleeper,
            ILogger _logger,
            IServiceProvider _serviceProvider)
        {
            this._rollBackRetreiver = _rollBackRetreiver;
            this._rollBackProcessor = _rollBackProcessor;
            this._transferRetriever = _transferRetriever;
            this._threadSleeper = _threadSleeper;
            this._logger = _logger;
            this._serviceProvider = _serviceProvider;

            _doProcess = true;

            _runningTransfers = new List<IPelmerexTransfer>();

            _objectTransferLock = new object();
        }

        private event EventHandler TransferProcessEvent;

        event EventHandler ITransferManager.TransferProcessEvent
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

        public void Setup(
            Settings settings)
        {
            // The flag is reset here, so Setup after Dispose starts the loop again. As a
            // background thread, the worker does not keep the process alive.
            _doProcess = true;

            _transferThread =
                new Thread(() =>
                {
                    Process(settings);
                });
            _transferThread.IsBackground = true;
            _transferThread.Start();
        }

        private void Process(
            Settings settings)
        {
            while (_doProcess)
            {
                try
                {
                    // Process RollBacks
                    var rollbackTransfers = _rollBackRetreiver.Retrieve(settings);

                    foreach (var rollbackTransfer in rollbackTransfers)
                    {
                        // A transfer of the sync that is still running is stopped first, so that it
                        // does not go on over what the rollback undoes.
                        foreach (var running in _runningTransfers.Where((transfer) => transfer.TransferData?.SyncID == rollbackTransfer.TransferData.SyncID))
                        {
                            running.Stop(false);
                            // Polls every 10 ms, with no time limit, until the transfer reports it
                            // has stopped.
                            while (running.IsRunning())
                                _threadSleeper.Sleep(10);
                        }
                        _rollBackProcessor.Process(
                            rollbackTransfer.TransferData,
                            rollbackTransfer.TargetClientStatus,
                            rollbackTransfer.TargetServerStatus);

                        // Raised once per rollback, after it is processed, carrying the project
                        // user token.
                        TransferProcessEvent?.Invoke(
                            this,
                            new FileTransferStatusArgs(
                                "TRANSFER_ROLLBACK",
                                rollbackTransfer.TransferData.ProjectUserToken));
                    }

                    // Cleanup
                    foreach (var transfer in _runningTransfers.Where((complete) => !complete.IsRunning()).ToList())
                    {
                        // ToList above copies the finished transfers first, so removing them from
                        // the list inside this loop does not break the enumeration.
                        TransferProcessEvent?.Invoke(this, new FileTransferStatusArgs("TRANSFER_COMPLETE", transfer.TransferData?.ProjectUserToken ?? string.Empty));
                        _runningTransfers.Remove(transfer);
                    }

                    // Perform Transfer
                    if (_runningTransfers.Count < 1)
                    {
                        // New work is fetched only once nothing is running.
                        var transfers = _transferRetriever.Retrieve(settings);

                        // Drops retrieved rows whose sync is already being run; ToList lets the
                        // source list be changed inside the loop.
                        foreach (var toRun in transfers.Where((toRun) => _runningTransfers.Any((running) => running.TransferData?.SyncID == toRun.SyncID)).ToList())
                        {
                            transfers.Remove(toRun);
                        }

                        // With no transfer running this is 1, then capped by the retrieved count:
                        // with 5 rows only the first starts, and with 0 rows none starts.
                        int numberOfTransfers = 1 - _runningTransfers.Count;

                        if (numberOfTransfers > transfers.Count)
                            numberOfTransfers = transfers.Count;

                        for(int i = 0; i < numberOfTransfers; i++)
                        {
                            IPelmerexTransfer _transfer;

                            // The comparison is exact and case-sensitive; any other type, such as
                            // "syncup", gets a download.
                            if (transfers[i].TransferType == "SYNCUP")
                            {
                                // ActivatorUtilities builds the instance, resolving its
                                // constructor arguments from the service provider without the type
                                // itself being registered.
                                _transfer = ActivatorUtilities.CreateInstance<PelmerexUpload>(_serviceProvider);
                            }
                            else
                            {
                                _transfer = ActivatorUtilities.CreateInstance<PelmerexDownload>(_serviceProvider);
                            }

                            _transfer.Start(transfers[i]);

                            // The handler is attached after Start, so only events raised after
                            // this point are forwarded.
                            _transfer.TransferEvent += new EventHandler(TransferProcessingEvent);

                            _runningTransfers.Add(_transfer);
                        }
                    }
                }
                catch (Exception _exception)
                {
                    try
                    {
                        _logger.Log("Error processing transfer data. " + _exception.Message + "; " + _exception.StackTrace);
                    }
                    catch { }
                }

                for (int i = 0; i < SleepSteps; i++)
                {
                    _threadSleeper.Sleep(10);

                    if (!_doProcess)
                        break;
                }
            }
        }

        public void Dispose()
        {
            _doProcess = false;

            foreach (var transfer in _runningTransfers)
            {
                // A new delegate for the same method and target counts as equal, so this removes
                // the handler added when the transfer started.
                transfer.TransferEvent -= new EventHandler(TransferProcessingEvent);
            }

            if (_transferThread != null)
            {
                if (_transferThread.IsAlive)
                {
                    // Blocks until the current pass ends, including any wait for a stopping
                    // transfer and up to one 10 ms sleep step.
                    _transferThread.Join();
                }
            }
        }

        private void TransferProcessingEvent(object sender, EventArgs _e)
        {
            TransferProcessEvent?.Invoke(sender, _e);
        }
    }
}
