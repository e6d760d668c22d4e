/*
 * Declares raising an error by code and details, returning bool, and reading back the transfer's
 * ErrorData.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IErrorHandler
    {
        bool RaiseError(TransferDataModel transferData, string errorCode, string errorDetails);

        ErrorData GetErrorData(TransferDataModel transferData);
    }
}
