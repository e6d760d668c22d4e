/*
 * Wraps an IDataProcessor so that each execute or retrieve call is retried on any exception, up to
 * ten attempts with a short sleep between them. Sleeping goes through IThreadSleeper and failures
 * go to ILogger, so both can be substituted. Null or empty input returns early, before the
 * dependencies are checked. After the last failed attempt the original exception is rethrown, so
 * callers still see the error.
 */
using LorraLix.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using LorraLix.Threading;

namespace LorraLix.DataAccess
{
    public class SQLiteAccessRetry : IDataAccessor
    {
        /// <summary>
        /// This is the total number of attempts, not extra retries: a call that keeps failing runs
        /// the processor ten times and sleeps nine times between them.
        /// </summary>
        const int SQLRetryAmount = 10;
        /// <summary>
        /// Pause in milliseconds between attempts, so a call that always fails spends about 90 ms
        /// sleeping (9 × 10) before it gives up.
        /// </summary>
        const int threadSleepAmount = 10;

        IDataProcessor _sqliteProcessor;
        IThreadSleeper _threadSleeper;
        ILogger _logger;

        public SQLiteAccessRetry(IDataProcessor sqliteProcessor, IThreadSleeper threadSleeper, ILogger logger)
        {
            _sqliteProcessor = sqliteProcessor;
            _threadSleeper = threadSleeper;
            _logger = logger;
        }

        public void Execute(List<DataRequest> requests, string connection = "")
        {
            // With nothing to run it returns before the dependency check, so an empty list never
            // throws, even if a dependency is null.
            if (requests == null || requests.Count == 0)
            {
                return;
            }

            if (_sqliteProcessor == null || _threadSleeper == null || _logger == null)
            {
                throw new NullReferenceException();
            }

            int iTemp = 0;

            while (iTemp < SQLRetryAmount)
            {
                try
                {
                    // The whole request list is passed again on each attempt, so a retried batch
                    // runs again from its first request.
                    _sqliteProcessor.Execute(requests, connection);
                    break;
                }
                catch (Exception ex)
                {
                    iTemp++;

                    // Only the final failure is logged here, with a count of 10; earlier failures
                    // are swallowed and followed by a sleep.
                    if (iTemp == SQLRetryAmount)
                    {
                        _logger.Log($"Error executing SQLite requests ({iTemp}).\n{ex.Message}\n{ex.StackTrace}");

                        // A bare throw keeps the original exception and its stack trace for the
                        // caller.
                        throw;
                    }

                    _threadSleeper.Sleep(threadSleepAmount);
                }
            }
        }

        public async Task ExecuteAsync(List<DataRequest> requests, string connection = "")
        {
            if (requests == null || requests.Count == 0)
            {
                return;
            }

            if (_sqliteProcessor == null || _threadSleeper == null || _logger == null)
            {
                throw new NullReferenceException();
            }

            int retryCount = 0;

            while (retryCount < SQLRetryAmount)
            {
                try
                {
                    await _sqliteProcessor.ExecuteAsync(requests, connection);
                    break;
                }
                catch (Exception ex)
                {
                    retryCount++;

                    if (retryCount == SQLRetryAmount)
                    {
                        _logger.Log($"Error executing SQLite requests ({retryCount}).\n{ex.Message}\n{ex.StackTrace}");

                        throw;
                    }
                    else
                    {
                        await _threadSleeper.SleepAsync(threadSleepAmount);
                    }
                }
            }
        }

        public DataSet Retrieve(DataRequest request, string connection = "")
        {
            if (request == null)
            {
                // A null request yields an empty DataSet rather than an error.
                return new DataSet();
            }

            if (_sqliteProcessor == null || _threadSleeper == null || _logger == null)
            {
                throw new NullReferenceException();
            }

            int iTemp = 0;

            while (iTemp < SQLRetryAmount)
            {
                try
                {
                    DataSet results = _sqliteProcessor.Retrieve(request, connection);

                    return results;
                }
                catch (Exception ex)
                {
                    // Unlike Execute, every failed attempt is logged along with the query text.
                    // The counter is logged before it is incremented, so the attempts show as 0
                    // through 9.
                    _logger.Log($"Error retrieving SQLite data from a request ({iTemp}).\n{ex.Message}\n{request.Query}");

                    iTemp++;

                    if (iTemp == SQLRetryAmount)
                    {
                        throw;
                    }

                    _threadSleeper.Sleep(threadSleepAmount);
                }
            }

            return new DataSet();
        }

        public async Task<DataSet> RetrieveAsync(DataRequest request, string connection = "")
        {
            if (request == null)
            {
                return new DataSet();
            }

            if (_sqliteProcessor == null || _threadSleeper == null || _logger == null)
            {
                throw new NullReferenceException();
            }

            int retryCount = 0;

            while (retryCount < SQLRetryAmount)
            {
                try
                {
                    // Awaiting inside the try is what lets faults from the asynchronous call land
                    // in the catch and be retried.
                    return await _sqliteProcessor.RetrieveAsync(request, connection);
                }
                catch (Exception ex)
                {
                    _logger.Log($"Error retrieving SQLite data from a request ({retryCount}).\n{ex.Message}\n{request.Query}");

                    retryCount++;

                    if (retryCount == SQLRetryAmount)
                    {
                        throw;
                    }
                    else
                    {
                        await _threadSleeper.SleepAsync(threadSleepAmount);
                    }
                }
            }

            return new DataSet();
        }
    }
}
