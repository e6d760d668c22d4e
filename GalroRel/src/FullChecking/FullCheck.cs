/*
 * Runs one full check of a project as a fixed sequence over five injected collaborators: it
 * suspends transfers, clears the stored check rows, processes folders then files, and clears
 * again. It then lifts the suspension and finally sets a status. Every step receives the same
 * ProjectData. Any exception from any step is swallowed and reported as a false return, so the
 * steps after the failing one, including the resume of transfers, do not run.
 */
using GalroRel.Models;

namespace GalroRel.FullChecking
{
    
	internal class FullCheck : IFullCheck
	{
		//external instance
		private IFullCheckTransferSuspend _fullCheckTransferSuspend;
		private IFullCheckCleanup _fullCheckCleanup;
		private IFullCheckFolders _fullCheckFolders;
		private IFullCheckFiles _fullCheckFiles;
		private IFullCheckSetStatus _fullCheckSetStatus;
		
		
		//
		// Construction
		//
		public FullCheck
		(
			IFullCheckTransferSuspend _fullCheckTransferSuspend,
			IFullCheckCleanup _fullCheckCleanup,
			IFullCheckFolders _fullCheckFolders,
			IFullCheckFiles _fullCheckFiles,
			IFullCheckSetStatus _fullCheckSetStatus
		)
		{
			this._fullCheckTransferSuspend = _fullCheckTransferSuspend;
			this._fullCheckCleanup = _fullCheckCleanup;
			this._fullCheckFolders = _fullCheckFolders;
			this._fullCheckFiles = _fullCheckFiles;
			this._fullCheckSetStatus = _fullCheckSetStatus;
		}
		
		
		//
		// interface IFullCheck implementation
		//
		public bool Process(ProjectData projectData)
		{
            try
            {
                //start
                _fullCheckTransferSuspend.SetSuspendState(projectData, true);
                _fullCheckCleanup.Cleanup(projectData);
                //process
                _fullCheckFolders.Process(projectData);
                _fullCheckFiles.Process(projectData);
                _fullCheckCleanup.Cleanup(projectData);
                //end
                _fullCheckTransferSuspend.SetSuspendState(projectData, false);
                //set status
                _fullCheckSetStatus.SetStatus(projectData, false);
            }
            catch
            {
                // Returning here skips the SetSuspendState(false) call, so the suspend state set
                // to true at the start is not reset by this method after a failure.
                return false;
            }
            return true;
		}
		
	}

}
