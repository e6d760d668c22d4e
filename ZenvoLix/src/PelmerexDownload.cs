/*
 * Runs a download transfer as a state machine on a background thread: server handshake, storage
 * check, block list retrieval, block download, archive unpacking, scheduling a full check, then
 * temp cleanup and completion. Start sets the first state from the transfer's saved status. Each
 * pass of the loop then runs every stage whose state matches, in order, so several stages can
 * advance in one pass. ChangeState reports each step through the client status setter and clears
 * non-critical errors. Exceptions are counted per stage by ProcessTry, and the loop ends on
 * completion, on certain exceptions, or once the error handler reports a critical error.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Net;
using System.Threading;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Download;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;
using LorraLix.Exceptions;
using LorraLix.Logging;
using LorraLix.Threading;
namespace ZenvoLix.Transfer
{
	public class PelmerexDownload : ZenvoLix.Transfer.IPelmerexTransfer
	{
		/// <summary>
		/// Start parses these names from TransferStatus and ChangeState writes them back with
		/// ToString, so renaming a member stops a saved transfer from resuming at that stage.
		/// </summary>
		internal enum DownloadStates
		{
			ServerHandshake = 0,
			FullCheck = 1,
			AwaitStorageCheck = 2,
			StorageCheck = 3,
			AwaitBlockList = 4,
			RetrieveBlockList = 5,
			DownloadBlocks = 6,
			DisableWatcher = 7,
			ProcessFiles = 8,
			ScheduleFullCheck = 9,
			EnableWatcher = 10,
			CleaningTempData = 11,
			Complete = 12
		}
		private const int RetryWaitMilliseconds = 500;
		private const int MaxRetriesBeforeError = 10;
		private readonly IHandShaker _handShaker;
		private readonly IFullChecker _fullChecker;
		private readonly IStorageChecker _storageChecker;
		private readonly IBlockListProcessor _blockListProcessor;
		private readonly IBlockProcessor _blockProcessor;
		private readonly IBlockStatusChecker _blockStatusChecker;
		private readonly IArchiveUnpacker _archiveUnpacker;
		private readonly IFileWatchController _fileWatchController;
		private readonly ITransferCleaner _transferCleaner;
		private readonly IClientStatusSetter _clientStatusSetter;
		private readonly IServerStatusSetter _serverStatusSetterLocal;
		private readonly IServerStatusSetter _serverStatusSetterExternal;
		private readonly IServerStatusRequester _serverStatusRequester;
		private readonly IErrorHandler _errorHandler;
		private readonly IThreadSleeper _threadSleeper;
		private readonly ILogger _logger;
		/// <summary>
		/// Set in Start, then advanced only by the download thread.
		/// </summary>
		private ZenvoLix.Transfer.PelmerexDownload.DownloadStates _downloadState = DownloadStates.ServerHandshake;
		private TransferDataModel _transferData;
		/// <summary>
		/// Consecutive failures in the current stage; ChangeState, ClearNonCriticalError and the
		/// tenth failure in ProcessTry all reset it to zero.
		/// </summary>
		private int _stageTryCount;
		/// <summary>
		/// Never set back to null, so once a thread has been created, later Start calls do nothing,
		/// even after that thread has finished.
		/// </summary>
		private Thread _downloadThread;
		private event EventHandler TransferEvent;
		/// <summary>
		/// Guards adding and removing TransferEvent handlers; the invokes in ProcessDownload read
		/// the delegate without taking this lock.
		/// </summary>
		private readonly object _objectLock;
		public TransferDataModel TransferData => _transferData;
		internal const string ProcessComplete = "COMPLETE";
		/// <summary>
		/// The "local" and "external" keyed setters sometimes get different codes: after a failed
		/// storage check, local is told COMPLETE but external is told DOWN_STORAGE.
		/// </summary>
		public PelmerexDownload(IHandShaker _handShaker, IFullChecker _fullChecker, IStorageChecker _storageChecker, IBlockListProcessor _blockListProcessor, IBlockProcessor _blockProcessor, IBlockStatusChecker _blockStatusChecker, IArchiveUnpacker _archiveUnpacker, IFileWatchController _fileWatchController, ITransferCleaner _transferCleaner, IClientStatusSetter _clientStatusSetter, [FromKeyedServices("local")] IServerStatusSetter _serverStatusSetterLocal, [FromKeyedServices("external")] IServerStatusSetter _serverStatusSetterExternal, IServerStatusRequester _serverStatusRequester, IErrorHandler _errorHandler, IThreadSleeper _threadSleeper, ILogger _logger)
		{
			this._handShaker = _handShaker;
			this._fullChecker = _fullChecker;
			this._storageChecker = _storageChecker;
			this._blockListProcessor = _blockListProcessor;
			this._blockProcessor = _blockProcessor;
			this._blockStatusChecker = _blockStatusChecker;
			this._archiveUnpacker = _archiveUnpacker;
			this._fileWatchController = _fileWatchController;
			this._transferCleaner = _transferCleaner;
			this._clientStatusSetter = _clientStatusSetter;
			this._serverStatusSetterLocal = _serverStatusSetterLocal;
			this._serverStatusSetterExternal = _serverStatusSetterExternal;
			this._serverStatusRequester = _serverStatusRequester;
			this._errorHandler = _errorHandler;
			this._threadSleeper = _threadSleeper;
			this._logger = _logger;
			_objectLock = new object();
		}
		/// <summary>
		/// Explicit interface event whose add and remove go through the lock, so subscribers added
		/// from several threads are not lost.
		/// </summary>
		event EventHandler ZenvoLix.Transfer.IPelmerexTransfer.TransferEvent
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
		public void Start(TransferDataModel transferData)
		{
			if (_downloadThread != null)
			{
				return;
			}
			_transferData = transferData;
			if (_downloadThread == null || !_downloadThread.IsAlive)
			{
				ClearNonCriticalError();
				// Enum.TryParse also accepts numeric text, so a status of "6" resumes at
				// DownloadBlocks; unparseable text restarts at the handshake.
				if (!Enum.TryParse<DownloadStates>(transferData.TransferStatus, out _downloadState))
				{
					_downloadState = DownloadStates.ServerHandshake;
				}
				_downloadThread = new Thread(ProcessDownload)
				{
					IsBackground = true
				};
				_downloadThread.Start();
			}
		}
		private void ProcessDownload()
		{
			// If this is null the thread exits at once, and Start will not create another thread.
			if (_transferData == null)
			{
				return;
			}
			do
			{
				try
				{
					// The handshake is tried again on each pass until it returns true.
					if (_downloadState == DownloadStates.ServerHandshake && _handShaker.HandShake(_transferData))
					{
						ChangeState(DownloadStates.FullCheck);
					}
					// Stays in FullCheck for as long as the full checker reports it is active.
					if (_downloadState == DownloadStates.FullCheck && !_fullChecker.IsActive(_transferData))
					{
						ChangeState(DownloadStates.AwaitStorageCheck);
					}
					if (_downloadState == DownloadStates.AwaitStorageCheck)
					{
						// Any status other than the two handled here leaves the state unchanged,
						// so the server is polled again after the 500 ms pause.
						string text = _serverStatusRequester.Request(_transferData);
						if (text == "COMPLETE")
						{
							_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("COMPLETE", "", 0, 0, ""));
							ChangeState(DownloadStates.Complete);
							// Breaking here skips the Complete block, so TransferEvent is not
							// raised on this path.
							break;
						}
						if (text == "AWAITING_STORAGE_CHECK")
						{
							ChangeState(DownloadStates.StorageCheck);
						}
					}
					if (_downloadState == DownloadStates.StorageCheck)
					{
						string text2 = null;
						string text3 = null;
						// For /Volumes paths the root is the volume folder: IndexOf('/', 9) finds
						// the slash after the volume name, so "/Volumes/Data/tmp" gives
						// "/Volumes/Data/". "/Volumes/Data" has no later slash and gives "".
						if (_transferData.Settings.TempFolderPath.StartsWith("/Volumes"))
						{
							text2 = _transferData.Settings.TempFolderPath.Substring(0, _transferData.Settings.TempFolderPath.IndexOf('/', 9) + 1);
						}
						else
						{
							// GetPathRoot returns null only for null input; a relative path gives
							// "", which passes the null checks below.
							text2 = Path.GetPathRoot(_transferData.Settings.TempFolderPath);
						}
						if (_transferData.ProjectFolder.StartsWith("/Volumes"))
						{
							text3 = _transferData.ProjectFolder.Substring(0, _transferData.ProjectFolder.IndexOf('/', 9) + 1);
						}
						else
						{
							text3 = Path.GetPathRoot(_transferData.ProjectFolder);
						}
						if (text2 == null)
						{
							throw new NullReferenceException("tempFolderPath");
						}
						if (text3 == null)
						{
							throw new NullReferenceException("destinationFolder");
						}
						bool num = _storageChecker.CheckStorage(_transferData, text2, text3);
						if (num)
						{
							_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("GETTING_FROM_S3", "", 0, 0, ""));
							_serverStatusSetterExternal.SetStatus(_transferData, new ServerStatusData("GETTING_FROM_S3", "", 0, 0, ""));
							ChangeState(DownloadStates.AwaitBlockList);
						}
						else
						{
							// Sets the state directly instead of through ChangeState, so the
							// DOWN_STORAGE error is not cleared. The Complete block later in the
							// same pass then raises the COMPLETE event.
							_errorHandler.RaiseError(_transferData, "DOWN_STORAGE", string.Empty);
							_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("COMPLETE", "", 0, 0, ""));
							_serverStatusSetterExternal.SetStatus(_transferData, new ServerStatusData("DOWN_STORAGE", "", 0, 0, ""));
							_clientStatusSetter.SetStatus(_transferData, DownloadStates.Complete.ToString());
							_downloadState = DownloadStates.Complete;
						}
					}
					if (_downloadState == DownloadStates.AwaitBlockList)
					{
						// Same polling as AwaitStorageCheck: other status strings leave the state
						// as it is.
						string text = _serverStatusRequester.Request(_transferData);
						if (text == "COMPLETE")
						{
							ChangeState(DownloadStates.Complete);
							break;
						}
						if (text == "READY_FOR_DOWNLOAD")
						{
							ChangeState(DownloadStates.RetrieveBlockList);
						}
					}
					if (_downloadState == DownloadStates.RetrieveBlockList)
					{
						// A false result ends the transfer as COMPLETE on both setters without
						// raising TransferEvent.
						if (_blockListProcessor.Process(_transferData))
						{
							ChangeState(DownloadStates.DownloadBlocks);
						}
						else
						{
							_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("COMPLETE", "", 0, 0, ""));
							_serverStatusSetterExternal.SetStatus(_transferData, new ServerStatusData("COMPLETE", "", 0, 0, ""));
							ChangeState(DownloadStates.Complete);
							break;
						}
					}
					if (_downloadState == DownloadStates.DownloadBlocks)
					{
						// Each pass downloads, then checks whether all blocks are present.
						_blockProcessor.Process(_transferData);
						bool complete = _blockStatusChecker.Check(_transferData);
						if (complete)
						{
							ChangeState(DownloadStates.DisableWatcher);
						}
						else
						{
							ClearNonCriticalError();
							// In a do-while, continue goes straight to the loop condition, so the
							// 500 ms pause is skipped while blocks remain.
							continue;
						}
					}
					// The file watcher stays disabled through unpacking and the full-check start,
					// and is enabled again after that.
					if (_downloadState == DownloadStates.DisableWatcher)
					{
						_fileWatchController.DisableFileWatcher(_transferData);
						ChangeState(DownloadStates.ProcessFiles);
					}
					if (_downloadState == DownloadStates.ProcessFiles)
					{
						_archiveUnpacker.Unpack(_transferData);
						ChangeState(DownloadStates.ScheduleFullCheck);
					}
					if (_downloadState == DownloadStates.ScheduleFullCheck)
					{
						// Waits one second before the full checker is started.
						_threadSleeper.Sleep(1000);
						_fullChecker.Start(_transferData);
						ChangeState(DownloadStates.EnableWatcher);
					}
					if (_downloadState == DownloadStates.EnableWatcher)
					{
						_fileWatchController.EnableFileWatcher(_transferData);
						_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("CLEANING", "", 0, 0, ""));
						_serverStatusSetterExternal.SetStatus(_transferData, new ServerStatusData("CLEANING", "", 0, 0, ""));
						ChangeState(DownloadStates.CleaningTempData);
					}
					if (_downloadState == DownloadStates.CleaningTempData)
					{
						_transferCleaner.Clean(_transferData);
						// Only the local setter is told COMPLETE here; external last received
						// CLEANING.
						_serverStatusSetterLocal.SetStatus(_transferData, new ServerStatusData("COMPLETE", "", 0, 0, ""));
						ChangeState(DownloadStates.Complete);
					}
					// Reached by every path except the breaks in the polling and block-list
					// stages; only this path raises the COMPLETE event.
					if (_downloadState == DownloadStates.Complete)
					{
						this.TransferEvent?.Invoke(this, new FileTransferStatusArgs("COMPLETE", _transferData.ProjectUserToken));
						break;
					}
					// Pause before the next pass when the current stage has not yet finished.
					_threadSleeper.Sleep(500);
				}
				catch (PelmerexOutOfDateException)
				{
					// Version and user failures raise their error right away and end the loop
					// without retrying.
					_errorHandler.RaiseError(_transferData, "INVALID_VERSION", string.Empty);
					break;
				}
				catch (PelmerexInvalidUserException ex)
				{
					_errorHandler.RaiseError(_transferData, "INVALID_USER", ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + ex.StackTrace);
					break;
				}
				catch (PelmerexConnectionFailureException ex2)
				{
					// Transient failures go through ProcessTry and only raise an error on the
					// tenth consecutive failure in a stage. The catch ignores the result, so the
					// loop keeps going until the handler reports a critical error.
					ProcessTry("SERVER_STATUS", ex2.Message + Environment.NewLine + ex2.InnerException?.Message + Environment.NewLine + ex2.StackTrace);
				}
				catch (PelmerexMaintenanceException)
				{
					ProcessTry("CONN_MAINT", string.Empty);
				}
				catch (PelmerexServerUnavailableException ex3)
				{
					ProcessTry("CONN_UNAVAILABLE", ex3.Message + Environment.NewLine + ex3.InnerException?.Message + Environment.NewLine + ex3.StackTrace);
				}
				catch (PelmerexBlockValidationFailureException ex4)
				{
					ProcessTry("DOWN_HASH_MISMATCH", ex4.Message + Environment.NewLine + ex4.InnerException?.Message + Environment.NewLine + ex4.StackTrace);
				}
				catch (PelmerexFileInvalidException ex5)
				{
					ProcessTry("DOWN_FILE_INVALID", ex5.Message + Environment.NewLine + ex5.InnerException?.Message + Environment.NewLine + ex5.StackTrace);
				}
				catch (WebException ex6)
				{
					// Maps the WebException status to an error code: connect failure, name
					// resolution and protocol error each get their own code, and anything else is
					// ERROR_UNKNOWN.
					if (ex6.Status == WebExceptionStatus.ConnectFailure)
					{
						ProcessTry("CONN_UNAVAILABLE", ex6.Message + Environment.NewLine + ex6.InnerException?.Message + Environment.NewLine + ex6.StackTrace);
					}
					else if (ex6.Status == WebExceptionStatus.NameResolutionFailure)
					{
						ProcessTry("SERVER_STATUS", ex6.Message + Environment.NewLine + ex6.InnerException?.Message + Environment.NewLine + ex6.StackTrace);
					}
					else if (ex6.Status == WebExceptionStatus.ProtocolError)
					{
						ProcessTry("CONN_MAINT", ex6.Message + Environment.NewLine + ex6.InnerException?.Message + Environment.NewLine + ex6.StackTrace);
					}
					else
					{
						ProcessTry("ERROR_UNKNOWN", ex6.Message + Environment.NewLine + ex6.InnerException?.Message + Environment.NewLine + ex6.StackTrace);
					}
				}
				catch (Exception ex7)
				{
					// ProcessTry returns true on the tenth failure; only here does that also log,
					// raise ERROR_CRITICAL and stop the loop.
					if (ProcessTry("ERROR_UNKNOWN", ex7.Message + Environment.NewLine + ex7.InnerException?.Message + Environment.NewLine + ex7.StackTrace))
					{
						_logger.Log("Unknown download error occured - " + ex7.Message + Environment.NewLine + ex7.StackTrace);
						this.TransferEvent?.Invoke(this, new FileTransferStatusArgs("ERROR_CRITICAL", _transferData.ProjectUserToken));
						break;
					}
				}
			}
			while (!_errorHandler.GetErrorData(_transferData).IsCritical);
		}
		/// <summary>
		/// Clears errors before switching, so each new stage starts with a try count of zero.
		/// </summary>
		private void ChangeState(DownloadStates state)
		{
			ClearNonCriticalError();
			_downloadState = state;
			_clientStatusSetter.SetStatus(_transferData, _downloadState.ToString());
		}
		private void ClearNonCriticalError()
		{
			// Raising ERROR_CLEAR through the error handler resets the error state.
			_errorHandler.RaiseError(_transferData, "ERROR_CLEAR", string.Empty);
			_stageTryCount = 0;
		}
		/// <summary>
		/// Each call sleeps 500 ms and returns false for failures 1 to 9; the tenth raises
		/// errorCode, resets the count and returns true. The count is shared across exception types
		/// within a stage, so 6 connection failures followed by 4 hash mismatches raise
		/// DOWN_HASH_MISMATCH.
		/// </summary>
		private bool ProcessTry(string errorCode, string errorDetails)
		{
			_stageTryCount++;
			if (_stageTryCount == 10)
			{
				_errorHandler.RaiseError(_transferData, errorCode, errorDetails);
				_stageTryCount = 0;
			}
			_threadSleeper.Sleep(500);
			return _stageTryCount == 0;
		}
		/// <summary>
		/// Does not touch the thread; it only raises FORCE_STOP or FORCE_STOP_PERMANENT. The loop
		/// notices through the error handler at its next condition check. Before Start has set
		/// transfer data, it does nothing.
		/// </summary>
		public void Stop(bool permanent)
		{
			if (_transferData != null)
			{
				if (permanent)
				{
					_errorHandler.RaiseError(_transferData, "FORCE_STOP_PERMANENT", string.Empty);
				}
				else
				{
					_errorHandler.RaiseError(_transferData, "FORCE_STOP", string.Empty);
				}
			}
		}
		/// <summary>
		/// False until Start has created a thread, then reflects whether that thread is still
		/// alive.
		/// </summary>
		public bool IsRunning()
		{
			if (_downloadThread == null)
			{
				return false;
			}
			return _downloadThread.IsAlive;
		}
	}
}
