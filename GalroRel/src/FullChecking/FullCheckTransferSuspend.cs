/*
 * Pauses or resumes a project's unfinished sync transfers around a full check by setting or
 * clearing the error code 'FULLCHECK' on its zp_Sync_Projects rows. The update runs immediately
 * through the data accessor, and any exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FullChecking
{
    internal class FullCheckTransferSuspend : IFullCheckTransferSuspend
    {
        private IDataAccessor dataAccessor;

        public FullCheckTransferSuspend(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public void SetSuspendState(ProjectData projectData, bool suspend)
        {
            try
            {
                string query;
                if (suspend == false)
                {
                    // Resuming clears only the 'FULLCHECK' code, so rows carrying another error
                    // code keep it.
                    query = @"
                        UPDATE
                            zp_Sync_Projects
                        SET
                            ErrorCode = NULL,
                            ModifyDate = $modifyDate
                        WHERE
                            ProjectID = $projectID
                            AND ErrorCode = 'FULLCHECK'
                            AND UPPER(TransferStatus) <> 'COMPLETE'
                        ;";
                }
                else
                {
                    // Suspending marks only rows without an error code, so an existing error is
                    // not overwritten and is not later cleared by a resume; rows whose
                    // TransferStatus is "complete" in any letter case, or NULL, are left alone.
                    query = @"
                        UPDATE
                            zp_Sync_Projects
                        SET
                            ErrorCode = 'FULLCHECK',
                            ModifyDate = $modifyDate
                        WHERE
                            ProjectID = $projectID
                            AND ErrorCode IS NULL
                            AND UPPER(TransferStatus) <> 'COMPLETE'
                        ;";
                }
                // ModifyDate is set to the current UTC time in sortable text form.
                List<DataParameter> parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                    new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                };
                dataAccessor.Execute(new List<DataRequest> { new DataRequest(query, parameter) });
            }
            catch
            {
                throw;
            }
        }
    }
}
