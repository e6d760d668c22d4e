using LorraLix.Threading;
using System.Data;
using LorraLix.Logging;

namespace LorraLix.DataAccess
{
	/// <summary>
	/// Data accessor which implements a retry mechanism when a query fails to connect or execute on a SQL database
	/// </summary>
	public class MSSQLAccessRetry : IDataAccessor
	{
		/// <summary>
		/// There are up to 10 attempts in total, with a pause of threadSleepAmount between them.
		/// The final failure is rethrown without a pause.
		/// </summary>
		public const int SQLRetryAmount = 10;
		public const int threadSleepAmount = 10;

		private readonly IDataProcessor _MSSQLProcessor;
		private readonly IThreadSleeper _threadSleeper;
		private readonly ILogger _logger;

		public MSSQLAccessRetry(
			IDataProcessor mssqlProcessor,
			IThreadSleeper threadSleeper,
			ILogger logger
		)
		{
			this._MSSQLProcessor = mssqlProcessor;
			this._threadSleeper = threadSleeper;
			this._logger = logger;
		}

		public void Execute(List<DataRequest> requests, string connection = "")
		{
			if (requests == null) { return; }
			if (requests.Count == 0) { return; }

			if (_MSSQLProcessor == null || _threadSleeper == null) { throw new NullReferenceException(); }

			int retryCount = 0;

			while (retryCount < SQLRetryAmount)
			{
				try
				{
					// Every retry reruns the whole batch. The processor rolls back on failure, so
					// a partial batch is not left committed.
					_MSSQLProcessor.Execute(requests, connection);
					break;
				}
				catch (Exception ex)
				{
					//increase the retry count
					retryCount++;

					//if retry count reaches the limit, throw an exception to handle upstream
					if (retryCount == SQLRetryAmount)
					{
						if (_logger != null)
						{
							_logger.Log($"Error executing MSSQL requests ({retryCount}).\n{ex.Message}\n{ex.StackTrace}");
						}

						throw;
					}

					//sleep between retries
					_threadSleeper.Sleep(threadSleepAmount);
				}
			}
		}

		/// <summary>
		/// Executes a list of MSSQL data requests asynchronously.
		/// </summary>
		/// <param name="requests">The list of data requests to execute.</param>
		/// <param name="connection">The connection name to use for executing the requests.</param>
		/// <exception cref="NullReferenceException">Thrown when the MSSQL processor or thread sleeper is null.</exception>
		public async Task ExecuteAsync(List<DataRequest> requests, string connection = "")
		{
			if (requests == null || requests.Count == 0) { return; }

			if (_MSSQLProcessor == null) { throw new NullReferenceException(nameof(_MSSQLProcessor)); }
			if (_threadSleeper == null) { throw new NullReferenceException(nameof(_threadSleeper)); }

			int retryCount = 0;

			while (retryCount < SQLRetryAmount)
			{
				try
				{
					await _MSSQLProcessor.ExecuteAsync(requests, connection);
					break;
				}
				catch (Exception ex)
				{
					//increase the retry count
					retryCount++;

					//if retry count reaches the limit, throw an exception to handle upstream
					if (retryCount == SQLRetryAmount)
					{
						if (_logger != null)
						{
							await _logger.LogAsync($"Error executing MSSQL requests ({retryCount}).\n{ex.Message}\n{ex.StackTrace}");
						}

						throw;
					}
					else
					{
						//sleep between retries
						await _threadSleeper.SleepAsync(threadSleepAmount);
					}
				}
			}
		}

		public DataSet Retrieve(DataRequest request, string connection = "")
		{
			if (request == null) { return new DataSet(); }

			if (_MSSQLProcessor == null || _threadSleeper == null) { throw new NullReferenceException(); }

			int retryCount = 0;

			while (retryCount < SQLRetryAmount)
			{
				try
				{
					return _MSSQLProcessor.Retrieve(request, connection);
				}
				catch (Exception ex)
				{
					if (_logger != null)
					{
						// This logs every failed attempt, including the query text, whereas
						// Execute logs only the last one.
						_logger.Log($"Error retrieving MSSQL data from a request ({retryCount}).\n{ex.Message}\n{request.Query}");
					}

					//increase the retry count
					retryCount++;

					//if retry count reaches the limit, throw an exception to handle upstream
					if (retryCount == SQLRetryAmount)
					{
						throw;
					}

					//sleep between retries
					_threadSleeper.Sleep(threadSleepAmount);
				}
			}

			// This cannot be reached while SQLRetryAmount is positive, because the loop either
			// returns or throws.
			return new DataSet();
		}

		public async Task<DataSet> RetrieveAsync(DataRequest request, string connection = "")
		{
			if (request == null) { return new DataSet(); }

			if (_MSSQLProcessor == null) { throw new NullReferenceException(nameof(_MSSQLProcessor)); }
			if (_threadSleeper == null) { throw new NullReferenceException(nameof(_threadSleeper)); }

			int retryCount = 0;

			while (retryCount < SQLRetryAmount)
			{
				try
				{
					return await _MSSQLProcessor.RetrieveAsync(request, connection);
				}
				catch (Exception ex)
				{
					if (_logger != null)
					{
						await _logger.LogAsync($"Error retrieving MSSQL data from a request ({retryCount}).\n{ex.Message}\n{request.Query}");
					}

					//increase the retry count
					retryCount++;

					//if retry count reaches the limit, throw an exception to handle upstream
					if (retryCount == SQLRetryAmount)
					{
						throw;
					}
					else
					{
						//sleep between retries
						await _threadSleeper.SleepAsync(threadSleepAmount);
					}
				}
			}

			return new DataSet();
		}
	}
}
