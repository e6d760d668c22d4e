/*
 * Reads a batch of folder and file pairs from the binary stream. Each pair becomes one
 * parameterized SQL request, which is returned and not run here. The request records the file as a
 * manual, completed merge entry under every project whose MergeProjectID points at the project
 * owning the given user token. Handlers added through the interface event are kept under a lock,
 * but this class does not raise the event. Any failure is logged and the original exception is
 * rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LorraLix.DataAccess;
using LorraLix.Logging;


namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_Conflicts : IExternalDataItemProjectProcessor
    {
        ILogger logger;

        /// <summary>
        /// Serializes the add and remove of handlers, so that concurrent subscribers do not race on
        /// the same delegate field.
        /// </summary>
        private readonly object _objectRealtimeLock;

        event EventHandler? RealtimeDataEvent;
        event EventHandler? IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        public ExternalDataItemProjectProcessor_Conflicts(ILogger _logger)
        {
            logger = _logger;
            _objectRealtimeLock = new object();
        }




        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                var list = new List<DataRequest>();

                // The 16-bit unsigned prefix caps a batch at 65535 entries, and a count of zero
                // returns an empty list. A stream that ends early throws from the reader, and the
                // catch below logs and rethrows that exception.
                var count = reader.ReadUInt16();

                for (int i = 0; i < count; i++)
                {
                    // Two length-prefixed strings are read in this fixed order. Swapping the reads
                    // would misalign every later entry.
                    var folderPath = reader.ReadString();
                    var fileName = reader.ReadString();


                    // The only interpolated value is the platform directory separator, and all
                    // received values go in as $ parameters. The join yields one row per merge
                    // project. NOT EXISTS turns a repeated pair into a no-op. For example, sending
                    // "docs" and "a.txt" twice for the same merge project inserts only once.
                    var queryText = $@"
                        INSERT INTO zp_Projects_Merges_Files (MergeProjectID, MergeFolder, FileName, ActionType, Status, CreateDate, ModifyDate)
                        SELECT
                            mergeProject.ProjectID,
                            mergeProject.LocalRootFolder || '{Path.DirectorySeparatorChar}' || $folderPath,
                            $fileName,
                            'Manual',
                            'Complete',
                            $createDate,
                            $createDate
                        FROM
                            zp_Projects AS project
                            INNER JOIN zp_Projects AS mergeProject
                                ON mergeProject.MergeProjectID = project.ProjectID
                        WHERE
                            project.ProjectUserToken = $projectUserToken
                            AND NOT EXISTS
                                (
                                    SELECT
                                        1
                                    FROM
                                        zp_Projects_Merges_Files AS existingMerges
                                    WHERE
                                        existingMerges.MergeProjectID = mergeProject.ProjectID
                                        AND existingMerges.MergeFolder = mergeProject.LocalRootFolder || '{Path.DirectorySeparatorChar}' || $folderPath
                                        AND existingMerges.FileName = $fileName
                                )
                        ;";


                    // $createDate is the current UTC time with milliseconds and fills both
                    // CreateDate and ModifyDate. It is taken per entry, so entries in one batch
                    // can carry slightly different times.
                    var parameters = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter () { Key = "$folderPath", Value = folderPath },
                            new DataParameter () { Key = "$fileName", Value = fileName },
                            new DataParameter () { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                        };

                    list.Add(new DataRequest(queryText, parameters, null));
                }


                return list;
            }
            catch
            {
                // The inner try swallows a logging failure, so the exception that gets rethrown is
                // the original one.
                try { logger.Log("Error: Realtime data. Unable to process external project conflicts."); } catch { }
                throw;
            }
        }
    }
}
