/*
 * Stamps one zp_Projects row with the current UTC time in its SuspendWatcherEnd column, sending a
 * single parameterised UPDATE through the injected data accessor.
 */
using System;
using System.Collections.Generic;
using LorraLix.DataAccess;

namespace GalroRel.RemoveProject
{
    internal class RemoveProjectFinalise : IRemoveProjectFinalise
    {
        private IDataAccessor _dataAccessor;

        public RemoveProjectFinalise(
            IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public void Finalise(
            ProjectRemoveModel project)
        {
            try
            {
                // The placeholders are matched by key to the parameters below; if no row has the
                // given ProjectID, nothing changes.
                var sqlString =
                    @"
                    UPDATE
                        zp_Projects
                    SET
                        SuspendWatcherEnd = $modifyDate
                    WHERE
                        ProjectID = $projectID
                    ;";

                // The timestamp is UTC text with a four-digit year, a 24-hour clock and
                // three-digit milliseconds, so such values sort by time as strings.
                _dataAccessor.Execute(
                    new List<DataRequest>()
                    {
                        new DataRequest(
                            sqlString,
                            new List<DataParameter>()
                            {
                                new DataParameter() { Key = "$projectID", Value = project.ProjectID },
                                new DataParameter() { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                            }),
                    },
                    "");
            }
            catch
            {
                // A bare throw hands any database error to the caller with its stack trace intact.
                throw;
            }
        }
    }
}
