/*
 * Records when background watching of a project is suspended and resumed by writing UTC timestamps
 * into that project's zp_Projects row through the shared data accessor. DisableFileWatcher stamps
 * SuspendWatcherStart with the current time and resets SuspendWatcherEnd to a fixed 1900-01-01
 * value. EnableFileWatcher then stamps only SuspendWatcherEnd. Each call is a single UPDATE keyed
 * by ProjectID, and any failure reaches the caller.
 */
using System;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;
using System.Collections.Generic;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to manage the background file watcher.
    /// </summary>
    class FileWatchController : IFileWatchController
    {
        /// <summary>
        /// Injected accessor that runs every statement of this class.
        /// </summary>
        private IDataAccessor dataAccessor;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        public FileWatchController(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Enable the file watcher.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public void EnableFileWatcher(TransferDataModel transferData)
        {
            // Only the end column is written, so the start time set by an earlier
            // DisableFileWatcher call is kept in the row.
            string query =
                """

                UPDATE
                    zp_Projects
                SET
                    SuspendWatcherEnd = $now
                WHERE
                    ProjectID = $projectID
                ;
                """;

            // The timestamp is formatted in the same text layout as the 1900-01-01 literal used in
            // DisableFileWatcher, so both columns hold comparable strings.
            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$projectID", Value = transferData.ProjectID },
                new DataParameter { Key = "$now", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            ];

            try
            {
                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }



        /// <summary>
        /// Disable the file watcher.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public void DisableFileWatcher(TransferDataModel transferData)
        {
            // The start and end columns are written together, so the end column is reset on every
            // disable until EnableFileWatcher writes it again.
            string query =
                """

                UPDATE
                    zp_Projects
                SET
                    SuspendWatcherStart = $now,
                    SuspendWatcherEnd = '1900-01-01 00:00:00.000'
                WHERE
                    ProjectID = $projectID
                ;
                """;

            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$projectID", Value = transferData.ProjectID },
                new DataParameter { Key = "$now", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            ];

            try
            {
                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                throw;
            }
        }
    }
}
