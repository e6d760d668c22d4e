/*
 * Outcomes of validating a transfer request: `Pass` or one specific reason for failure.
 */
namespace GalmeFen.Models
{
    public enum ValidateTransferRequestResult
	{
		Pass,
		FailGeneric,
        FailStorage,
        FailUploadBlocked,
		FailDownloadBlocked,
		FailReleaseInProgress,
		FailDownloadRequired,
		FailTeamLeader,
		FailProjectNotExists
	}
}
