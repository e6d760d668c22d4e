/*
 * Runs one upload as a stage machine on a background thread. Start picks the resume stage by
 * parsing the transfer's TransferStatus, and ProcessUpload then walks the stages in enum order,
 * each handled by its injected collaborator. The stage checks are consecutive ifs, so several
 * stages can finish in one pass; a stage that does not advance waits 500 ms and is tried again.
 * ChangeState is the only way forward and resets the failure count, while transient exceptions go
 * through ProcessTry, which raises an error code after ten failures in a row. The loop ends on
 * Complete, on fatal exceptions, or once the error handler reports a critical error.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;
using ZenvoLix.Transfer.Upload;
using LorraLix;
using LorraLix.Exceptions;
using LorraLix.Logging;
using LorraLix.Threading;
using static ZenvoLix.Transfer.PelmerexUpload;

namespace ZenvoLix.Transfer
{
    public class PelmerexUpload : IPelmerexTransfer
    {
        /// <summary>
        /// Stages in the order ProcessUpload runs them. ChangeState reports ToString() of these
        /// names and Start parses TransferStatus back into them, so renaming a member changes the
        /// strings Start accepts.
        /// </summary>
        internal enum UploadStates
        {
            ServerHandshake,
            FullCheck,
            PrepareChanges,
            BuildOutput,
            BuildManifest,
            SendManifest,
            SendBlocks,
            AwaitServerCompletion,
            CleaningTempData,
            Complete
        }

        #region VARIABLES

        private IHandShaker _handShaker;
        private IFullChecker _fullChecker;

        private ITransferTimeSetter _transferTimeSetter;
        private IChangesPrepareProcessor _changesPreparProcesser;
        private IOutputBuildProcessor _outputBuildProcessor;
        private IManifestBuilder _manifestBuilder;
        private IManifestProcessor _manifestProcessor;
        private IManifestChecker _manifestChecker;
        private IBlockProcessor _blockProcessor;

        private ITransferCleaner _transferCleaner;

        private IClientStatusSetter _clientStatusSetter;
        /// <summary>
        /// Both setters use the same interface and are told apart by the "local" and "external"
        /// service keys.
        /// </summary>
        private IServerStatusSetter _serverStatusSetterLocal;
        private IServerStatusSetter _serverStatusSetterExternal;
        private IServerStatusRequester _serverStatusRequester;

        private IErrorHandler _errorHandler;

        private IThreadSleeper _threadSleeper;

        private ILogger _logger;

        /// <summary>
        /// Set by Start before the thread begins, and afterwards only by ChangeState on the worker
        /// thread.
        /// </summary>
        private UploadStates _uploadState;

        private TransferDataModel? _transferData;

        /// <summary>
        /// Set once by Start and never cleared, so it also guards against a second start.
        /// </summary>
        private System.Threading.Thread? _uploadThread;

        /// <summary>
        /// Pause after a pass whose stage did not advance, and after each counted failure in
        /// ProcessTry.
        /// </summary>
        private const int RetryWaitMilliseconds = 500;

        /// <summary>
        /// Number of consecutive counted failures before ProcessTry raises the error code.
        /// </summary>
        private const int MaxRetriesBeforeError = 10;

        private int _stageTryCount = 0;

        /// <summary>
        /// Guards only subscription changes to TransferEvent; raising the event takes no lock.
        /// </summary>
        private readonly object _objectLock;

        #endregion VARIABLES

        #region VARIABLE ACCESSORS

        public TransferDataModel? TransferData
        {
            get { return _transferData; }
        }

        #endregion VARIABLE ACCESSORS

        #region EVENTS

        private event EventHandler? TransferEvent;

        event EventHandler? IPelmerexTransfer.TransferEvent
        {
            add
            {
                lock (_objectLock)
                {
                    TransferEvent += value;
                }
            }
            remove
            {
                lock (_objectLock)
                {
                    TransferEvent -= value;
                }
            }
        }

        /// <summary>
        /// Exact status string from the server status requester that ends AwaitServerCompletion; it
        /// is also the text sent to subscribers on success.
        /// </summary>
        internal const string ProcessComplete = "COMPLETE";

        #endregion EVENTS

        #region CONSTRUCTORS

        public PelmerexUpload(IHandShaker _handShaker, IFullChecker _fullChecker, ITransferTimeSetter _transferTimeSetter, IChangesPrepareProcessor _changesPreparProcesser, IOutputBuildProcessor _outputBuildProcessor, IManifestBuilder _manifestBuilder, IManifestProcessor _manifestProcessor, IManifestChecker _manifestChecker, IBlockProcessor _blockProcessor, ITransferCleaner _transferCleaner, IClientStatusSetter _clientStatusSetter, [FromKeyedServices("local")] IServerStatusSetter _serverStatusSetterLocal, [FromKeyedServices("external")] IServerStatusSetter _serverStatusSetterExternal, IServerStatusRequester _serverStatusRequester, IErrorHandler _errorHandler, IThreadSleeper _threadSleeper, ILogger _logger) : base()
        {
            this._handShaker = _handShaker;
            this._fullChecker = _fullChecker;

            this._transferTimeSetter= _transferTimeSetter;
            this._changesPreparProcesser = _changesPreparProcesser;
            this._outputBuildProcessor = _outputBuildProcessor;
            this._manifestBuilder = _manifestBuilder;
            this._manifestProcessor = _manifestProcessor;
            this._manifestChecker = _manifestChecker;
            this._blockProcessor = _blockProcessor;

            this._transferCleaner = _transferCleaner;

            this._clientStatusSetter = _clientStatusSetter;
            this._serverStatusSetterLocal = _serverStatusSetterLocal;
            this._serverStatusSetterExternal = _serverStatusSetterExternal;
            this._serverStatusRequester = _serverStatusRequester;

            this._errorHandler = _errorHandler;

            this._threadSleeper = _threadSleeper;

            this._logger= _logger;

            this._objectLock = new object();
        }

        #endregion CONSTRUCTORS

        #region PROCESSES

        /// <summary>
        /// Start the upload process
        /// </summary>
        /// <param name="transferData"></param>
        public void Start(TransferDataModel transferData)
        {

            // Check status of transfer currently.
            if (_uploadThread != null)
            {
                // Once a worker thread exists, later calls return here even after that thread has
                // ended, so one instance runs at most one upload.
                return;
            }

            _transferData = transferData;

            if (_uploadThread == null || !_uploadThread.IsAlive)
            {
                // Reports ERROR_CLEAR and zeroes the try count before the worker starts.
                ClearNonCriticalError();

                // This TryParse overload is case-sensitive. A null, empty or unknown
                // TransferStatus starts from the handshake, while a stored name such as
                // "SendBlocks" resumes at that stage.
                if (!Enum.TryParse(transferData.TransferStatus, out _uploadState))
                {
                    _uploadState = UploadStates.ServerHandshake;
                }

                _uploadThread = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessUpload));
                _uploadThread.IsBackground = true;
                _uploadThread.Start();
            }
        }

        /// <summary>
        /// Worker loop. Example: with FullCheck passing, PrepareChanges, BuildOutput,
        /// BuildManifest, SendManifest and SendBlocks can all run in one pass before the first
        /// sleep.
        /// </summary>
        private void ProcessUpload()
        {
            if (_transferData is null)
            {
                return;
            }

            // Checked before every pass, including passes after a caught exception or the manifest
            // continue.
            while (!_errorHandler.GetErrorData(_transferData).IsCritical)
            {
                try
                {
                    // Hand shake with the server to start or continue the transfer
                    if (_uploadState == UploadStates.ServerHandshake)
                    {
                        // A false result keeps the stage, so the handshake repeats every 500 ms
                        // without counting as a failure.
                        if (_handShaker.HandShake(_transferData))
                        {
                            ChangeState(UploadStates.FullCheck);
                        }
                    }

                    // Locally check if we can do a complete transfer
                    if (_uploadState == UploadStates.FullCheck)
                    {
                        // The stage advances only when the checker reports not active; otherwise
                        // it is polled on every pass.
                        if (!_fullChecker.IsActive(_transferData))
                        {
                            _transferData.SetTransferStartDate(DateTime.UtcNow);
                            _transferTimeSetter.UpdateTransferStartTime(_transferData);

                            ChangeState(UploadStates.PrepareChanges);
                        }
                    }

                    // Prepare the changes for a transfer depending on what state the files are in on local device.
                    if (_uploadState == UploadStates.PrepareChanges)
                    {
                        // No result is checked, so the stage advances unless Process throws.
                        _changesPreparProcesser.Process(_transferData);

                        ChangeState(UploadStates.BuildOutput);
                    }

                    // Build the output ready for upload
                    if (_uploadState == UploadStates.BuildOutput)
                    {
                        if (_outputBuildProcessor.Process(_transferData))
                        {
                            ChangeState(UploadStates.BuildManifest);
                        }
                        else
                        {
                            // When the build returns false, both setters receive CLEANING and the
                            // manifest and block stages are skipped.
                            _serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("CLEANING", "", 0, 0, ""));
                            _serverStatusSetterExternal.SetStatus(_transferData, new ServerStatusData("CLEANING", "", 0, 0, ""));

                            ChangeState(UploadStates.AwaitServerCompletion);
                        }

                    }

                    // Build the manifest ready for transfer to external server
                    if (_uploadState == UploadStates.BuildManifest)
                    {
                        _manifestBuilder.BuildManifest(_transferData);

                        ChangeState(UploadStates.SendManifest);
                    }

                    // Send the manifest ready for transfer to external server
                    if (_uploadState == UploadStates.SendManifest)
                    {
                        // The manifest is sent and then checked, so a failed check sends it again
                        // on the next pass.
                        _manifestProcessor.ProcessManifest(_transferData);

                        if(_manifestChecker.CheckManifest(_transferData))
                        {
                            ChangeState(UploadStates.SendBlocks);
                        }
                        else
                        {
                            // Resets the try count and skips the sleep, so a failing manifest
                            // check retries at once; only the critical-error test at the loop head
                            // can stop it.
                            ClearNonCriticalError();
                            continue;
                        }
                    }

                    if (_uploadState == UploadStates.SendBlocks)
                    {
                        // A send failure surfaces as PelmerexBlockUploadException and is retried
                        // below, resuming after the last completed block.
                        _blockProcessor.ProcessBlocks(_transferData);

                        ChangeState(UploadStates.AwaitServerCompletion);
                    }

                    // Request the server status until it says complete
                    if (_uploadState == UploadStates.AwaitServerCompletion)
                    {
                        // Any result other than exactly COMPLETE waits 500 ms and polls again;
                        // this polling is never counted by ProcessTry.
                        var bizError = _serverStatusRequester.Request(_transferData);

                        if (bizError == ProcessComplete)
                        {
                            // Subscribers hear of success on this worker thread, before temp data
                            // is cleaned.
                            TransferEvent?.Invoke(this, new FileTransferStatusArgs(bizError, _transferData.ProjectUserToken));

                            ChangeState(UploadStates.CleaningTempData);
                        }
                    }

                    if (_uploadState == UploadStates.CleaningTempData)
                    {
                        _transferCleaner.Clean(_transferData);

                        ChangeState(UploadStates.Complete);
                    }

                    if (_uploadState == UploadStates.Complete)
                    {
                        // The only normal exit; IsRunning turns false once the thread ends.
                        break;
                    }

                    // Reached only by passes that did not throw; failures sleep inside ProcessTry
                    // instead.
                    _threadSleeper.Sleep(RetryWaitMilliseconds);
                }
                catch (PelmerexStoppedException)
                {
                    // BlockProcessor throws this when it sees a critical error between blocks; the
                    // thread ends without raising anything more.
                    break;
                }
                catch (PelmerexOutOfDateException)
                {
                    // Version and user errors are not retried: the error is raised once and the
                    // thread ends.
                    _errorHandler.RaiseError(_transferData, "INVALID_VERSION", string.Empty);

                    break;
                }
                catch (PelmerexInvalidUserException ex)
                {
                    _errorHandler.RaiseError(_transferData, "INVALID_USER", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);

                    break;
                }
                catch (PelmerexConnectionFailureException ex)
                {
                    // Here the ProcessTry result is ignored, so after the tenth failure the code
                    // is raised, counting restarts and the loop goes on unless the handler now
                    // reports a critical error.
                    ProcessTry("SERVER_STATUS", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                }
                catch (PelmerexMaintenanceException)
                {
                    ProcessTry("CONN_MAINT", string.Empty);
                }
                catch (PelmerexServerUnavailableException ex)
                {
                    ProcessTry("CONN_UNAVAILABLE", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                }
                catch (PelmerexBlockUploadException ex)
                {
                    ProcessTry("BLOCK_UPLOAD_FAIL", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                }
                catch (System.Net.WebException ex)
                {
                    // Web failures with any other status are counted as unknown retries.
                    if(ex.Status == System.Net.WebExceptionStatus.ConnectFailure)
                    {
                        ProcessTry("CONN_UNAVAILABLE", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                    }
                    else if (ex.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    {
                        ProcessTry("SERVER_STATUS", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                    }
                    else if (ex.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        ProcessTry("CONN_MAINT", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                    }
                    else
                    {
                        ProcessTry("ERROR_UNKNOWN", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // The match is on the message text; any other IOException takes the fatal
                    // branch.
                    if (ex.Message.Contains("being used by another process"))
                    {
                        // Do not log this exception as we know it is happening and it is un-avoidable.
                        ProcessTry("UPLOAD_FILE_IN_USE", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
                    }
                    else
                    {
                        // Other I/O failures are not retried: they are logged, reported as
                        // ERROR_CRITICAL and end the thread.
                        _logger.Log("Download broke - " + ex.Message + Environment.NewLine + ex.StackTrace);
                        // Can not handle this exception, report to user.
                        TransferEvent?.Invoke(this, new FileTransferStatusArgs("ERROR_CRITICAL", _transferData.ProjectUserToken));

                        break;
                    }
                }
                catch (Exception ex)
                {
                    // ProcessTry returns true only on the tenth consecutive failure. Example: nine
                    // failures each sleep 500 ms and loop, and the tenth raises ERROR_UNKNOWN,
                    // then logs, notifies and exits.
                    if (ProcessTry("ERROR_UNKNOWN", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace))
                    {
                        _logger.Log("Unknown upload error occured - " + ex.Message + Environment.NewLine + ex.StackTrace);
                        TransferEvent?.Invoke(this, new FileTransferStatusArgs("ERROR_CRITICAL", _transferData.ProjectUserToken));

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The only path between stages. It clears errors and the try count first, so failures
        /// counted in one stage never carry into the next.
        /// </summary>
        private void ChangeState(UploadStates state)
        {
            ClearNonCriticalError();
            _uploadState = state;
            // Set state - not neccesary but nice to have
            _clientStatusSetter.SetStatus(_transferData, _uploadState.ToString());
        }

        /// <summary>
        /// Used on start, on every stage change and after each failed manifest check.
        /// </summary>
        private void ClearNonCriticalError()
        {
            _errorHandler.RaiseError(_transferData, "ERROR_CLEAR", string.Empty);
            _stageTryCount = 0;
        }

        /// <summary>
        /// Counts one failure and always sleeps. On exactly the tenth failure it raises the code
        /// and resets the count, which is why only that call returns true: calls 1 to 9 return
        /// false, and the next failure counts from 1 again.
        /// </summary>
        private bool ProcessTry(string errorCode, string errorDetails)
        {
            _stageTryCount++;
            if (_stageTryCount == MaxRetriesBeforeError)
            {
                _errorHandler.RaiseError(_transferData, errorCode, errorDetails);
                _stageTryCount = 0;
            }

            _threadSleeper.Sleep(RetryWaitMilliseconds);

            return _stageTryCount == 0;
        }

        /// <summary>
        /// Only records FORCE_STOP or FORCE_STOP_PERMANENT and does not touch the thread. The
        /// worker stops only if the handler then reports a critical error, which is checked at the
        /// loop head and before each block. Before Start this does nothing.
        /// </summary>
        public void Stop(bool permanent)
        {
            if (_transferData == null)
            {
                return;
            }

            if (permanent)
            {
                _errorHandler.RaiseError(_transferData, "FORCE_STOP_PERMANENT", string.Empty);
            }
            else
            {
                _errorHandler.RaiseError(_transferData, "FORCE_STOP", string.Empty);
            }
        }

        /// <summary>
        /// False before the first Start; after that, whether the worker thread is still alive.
        /// </summary>
        public bool IsRunning()
        {
            if (_uploadThread == null)
            {
                return false;
            }

            return _uploadThread.IsAlive;
        }
        #endregion PROCESSES
    }
}
