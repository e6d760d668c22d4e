/*
 * Enumerations for project kind, sharing direction and share origin. `ProjectTypes` and
 * `ProjectShareTypes` start at 1, so 0 is not a defined member.
 */
namespace GalmeFen.Helper
{
	public enum ProjectTypes
    {
        FileTransfer = 1,
        Unity = 2
    }

    public enum ShareTypes
    {
        TwoWay,
        OneWay,
        Blocked
	}

    public enum ProjectShareTypes
    {
        UIShare = 1,
        ProtocolShare = 2
    }
}
