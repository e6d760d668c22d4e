/*
 * Public contract returning a bool outcome after processing a given TransferDataModel.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload;

public interface IOutputBuildProcessor
{
    bool Process(TransferDataModel transferData);
}
