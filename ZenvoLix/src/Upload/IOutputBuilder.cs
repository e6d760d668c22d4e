/*
 * Internal contract taking a TransferDataModel and a list of strings, returning nothing.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload;

internal interface IOutputBuilder
{
    void BuildOutput(TransferDataModel transferData, List<string> outputData);
}
