/*
 * Reads a batch of linked-project entries and turns each into SQL requests against the link table,
 * scoped to the project owning the given user token. An entry whose status is exactly "Deleted"
 * yields one delete request. Any other status yields an insert of the link when it is absent,
 * followed by an update of its name, which together act as an upsert. All requests for one entry
 * share a single parameter list. A malformed project token aborts the whole batch: the
 * FormatException is logged and rethrown, and none of the requests already built is returned.
 * Handlers are kept under a lock but never raised here.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LorraLix.DataAccess;
using LorraLix.Logging;


namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_Links : IExternalDataItemProjectProcessor
    {
        ILogger logger;

        private readonly object _objectRealtimeLock;

        event EventHandler? RealtimeDataEvent;
        event EventHandler? IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        public ExternalDataItemProjectProcessor_Links(ILogger _logger)
        {
            logger = _logger;
            _objectRealtimeLock = new object();
        }




        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                var list = new List<DataRequest>();

                // The 16-bit count caps the batch at 65535 entries, and zero returns an empty
                // list.
                var count = reader.ReadUInt16();

                for (int i = 0; i < count; i++)
                {
                    // The token must parse as a Guid before anything else is read. The parsed
                    // value is discarded, and the original string is what gets stored.
                    var project_token = reader.ReadString();
                    if (!Guid.TryParse(project_token, out _))
                    {
                        throw new FormatException("projectToken");
                    }

                    // Name and status follow the token in this fixed order.
                    var project_name = reader.ReadString();
                    var status = reader.ReadString();


                    // Every query below uses all three keys, so one list serves whichever branch
                    // runs.
                    var parameters = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter () { Key = "$projectToken", Value = project_token },
                            new DataParameter () { Key = "$projectName", Value = project_name },
                        };


                    // The comparison is exact and case-sensitive. "deleted", an empty string or
                    // any other text takes the upsert branch.
                    if (status == "Deleted")
                    {
                        // A link is deleted only when both its token and its stored name match,
                        // and only under the project owning the user token. If the stored name
                        // differs from the one sent, nothing is deleted.
                        var queryText = $@"
                            DELETE
                            FROM
                                zp_Projects_Linked
                            WHERE
                                ProjectLinkID IN
                                    (
                                        SELECT
                                            ProjectLinkID
                                        FROM
                                            zp_Projects_Linked AS linked
                                            INNER JOIN zp_Projects AS projects
                                                ON linked.ProjectID = projects.ProjectID
                                        WHERE
                                            projects.ProjectUserToken = $projectUserToken
                                            AND linked.ProjectToken = $projectToken
                                            AND linked.ProjectName = $projectName
                                    )
                            ;";

                        list.Add(new DataRequest(queryText, parameters, null));
                    }

                    else
                    {
                        // The duplicate check uses ProjectID and ProjectToken only, not the name.
                        // Re-sending a known token with a new name therefore inserts nothing, and
                        // the rename is left to the update that follows.
                        var queryText = $@"
                            INSERT INTO zp_Projects_Linked (ProjectID, ProjectToken, ProjectName)
                            SELECT
                                projects.ProjectID,
                                $projectToken,
                                $projectName
                            FROM
                                zp_Projects AS projects
                            WHERE
                                projects.ProjectUserToken = $projectUserToken
                                AND NOT EXISTS
                                    (
                                        SELECT
                                            1
                                        FROM
                                            zp_Projects_Linked AS linked
                                        WHERE
                                            linked.ProjectID = projects.ProjectID
                                            AND linked.ProjectToken = $projectToken
                                    )
                            ;";

                        list.Add(new DataRequest(queryText, parameters, null));


                        // Runs whether or not the insert added a row, and sets the name on the
                        // link matching this project and token. After a fresh insert it writes the
                        // same name again.
                        queryText = $@"
                            UPDATE
                                zp_Projects_Linked
                            SET
                                ProjectName = $projectName
                            WHERE
                                ProjectLinkID IN
                                    (
                                        SELECT
                                            linked.ProjectLinkID
                                        FROM
                                            zp_Projects_Linked AS linked
                                            INNER JOIN zp_Projects AS projects
                                                ON linked.ProjectID = projects.ProjectID
                                        WHERE
                                            projects.ProjectUserToken = $projectUserToken
                                            AND linked.ProjectToken = $projectToken
                                    )
                            ;";

                        list.Add(new DataRequest(queryText, parameters, null));
                    }
                }


                return list;
            }
            catch
            {
                // Logging failures are ignored so that the original exception is the one rethrown.
                try { logger.Log("Error: Realtime data. Unable to process external project links."); } catch { }
                throw;
            }
        }
    }
}
