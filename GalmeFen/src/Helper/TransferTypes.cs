/*
 * Direction of a transfer: upload or download.
 */
namespace GalmeFen.Helper
{
	public enum TransferTypes
	{
		Upload,
		Download
	}
}
