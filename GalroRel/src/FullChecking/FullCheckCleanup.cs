/*
 * Deletes every stored folder row and file row of one project from the two full check tables,
 * keyed by the project's ID. Both deletes are queued as requests and handed to the data accessor
 * in a single Execute call.
 */
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FullChecking
{
	internal class FullCheckCleanup : IFullCheckCleanup
	{
		//external instance
		private IDataAccessor _dataAccessor;
		
		
		//
		// Construction
		//
		public FullCheckCleanup
		(
			IDataAccessor _dataAccessor
		)
		{
			this._dataAccessor = _dataAccessor;
		}
		
		
		//
		// interface IFullCheckCleanup implementation
		//
		public void Cleanup(ProjectData projectData)
		{
            try
            {
                //folders - delete
                List<DataRequest> requests = new List<DataRequest>();
                // One parameter list serves both requests, since each query binds the same
                // $projectID placeholder.
                List<DataParameter> dataParameters =
                [
                    new DataParameter() { Key = "$projectID", Value = projectData.ProjectID },
                ];
                string query =
                    """

                                    DELETE
                                    FROM
                                        zp_Projects_FullCheck_Folders
                                    WHERE
                                        ProjectID = $projectID
                    """;
                requests.Add(new DataRequest(query, dataParameters));
                //files - delete
                query =
                    """

                                    DELETE
                                    FROM
                                        zp_Projects_FullCheck_Files
                                    WHERE
                                        ProjectID = $projectID
                    """;
                requests.Add(new DataRequest(query, dataParameters));
                // Exceptions from Execute are rethrown unchanged by the catch below, so
                // FullCheck.Process sees them and returns false.
                _dataAccessor.Execute(requests, "");
            }
            catch
            {
                throw;
            }
        }
	}

}
