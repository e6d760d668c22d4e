/*
 * Marks a project as removed in the local database instead of deleting its row. Remove and
 * RemoveAsync send a one-request batch built by GetProjectRemovalRequest. That request sets
 * ProjectType to DELETE_MANUAL and records the current UTC time as the watcher suspension start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalmeFen.Projects;

using LorraLix.DataAccess;

internal class ProjectRemoveLocal : IProjectRemoveLocal
{
    private readonly IDataAccessor dataAccessor;


    public ProjectRemoveLocal(
        IDataAccessor _dataAccessor
    ) {
        this.dataAccessor = _dataAccessor;
    }


    public void Remove(
        string projectUserToken
    ) {
        try {
            this.dataAccessor.Execute(
                this.GetProjectRemovalRequest(
                    projectUserToken
                ),
                ""
            );

        } catch {
            throw;
        }
    }

    public async Task RemoveAsync(
        string projectUserToken
    ) {
        try {
            await this.dataAccessor.ExecuteAsync(
                this.GetProjectRemovalRequest(
                    projectUserToken
                ),
                ""
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Only the row whose token matches is changed; the merge and history rows have their own
    /// tokens and are left as they are. The token is uppercased to match how it is stored at
    /// registration, and an unknown token updates nothing. SuspendWatcherEnd is reset to the 1900
    /// value.
    /// </summary>
    private List<DataRequest> GetProjectRemovalRequest(
        string projectUserToken
    ) {
        try {
            string query = @"
                    UPDATE
                        zp_Projects
                    SET
                        ProjectType = 'DELETE_MANUAL',
                        SuspendWatcherStart = $modifyDate,
                        SuspendWatcherEnd = '1900-01-01 00:00:00.000'
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

            var parameters = new List<DataParameter>{
                new DataParameter{
                    Key = "$projectUserToken",
                    Value = projectUserToken.ToString().ToUpper()
                },

                new DataParameter{
                    Key = "$modifyDate",
                    Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                },
            };

            return [
                new DataRequest(
                    query: query,
                    parameters: parameters
                ),
            ];

        } catch {
            throw;
        }
    }
}
