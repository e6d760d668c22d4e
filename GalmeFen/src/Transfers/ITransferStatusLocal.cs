/*
 * Contract for reading the current transfer status and error status.
 */
using GalmeFen.Models;

namespace GalmeFen.Transfers
{
    public interface ITransferStatusLocal
    {
        TransferStatusModel GetStatus();
        string GetErrorStatus();
    }
}
