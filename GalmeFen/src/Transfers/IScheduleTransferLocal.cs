/*
 * Contract for scheduling a transfer. It records the project token, direction, size in bytes,
 * message and whether access should be updated.
 */
using GalmeFen.Helper;

namespace GalmeFen.Transfers
{
    public interface IScheduleTransferLocal
    {
        void Create(string projectUserToken, TransferTypes transferType, long transferSize, string message, bool updateAccess);
        Task CreateAsync(string projectUserToken, TransferTypes transferType, long transferSize, string message, bool updateAccess);
    }
}
