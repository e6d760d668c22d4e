/*
 * Internal contract turning a list of string lines into one formatted string.
 */
using System.Collections.Generic;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IManifestFormatter
    {
        string Format(List<string> manifestData);
    }
}
