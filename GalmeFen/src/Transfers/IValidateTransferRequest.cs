/*
 * Contract for checking a transfer request for a project and direction against the settings and a
 * storage model. It returns one `ValidateTransferRequestResult`.
 */
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Transfers
{
    public interface IValidateTransferRequest
    {
        ValidateTransferRequestResult Validate(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storageModel);

        Task<ValidateTransferRequestResult> ValidateAsync(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storageModel);
    }
}
