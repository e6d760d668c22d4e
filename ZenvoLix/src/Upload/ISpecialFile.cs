/*
 * Internal contract pairing creation and deletion of a file selected by extension; creation takes
 * string-line content and returns a string.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface ISpecialFile
    {
        string CreateFile(TransferDataModel transferData, string fileExtension, List<string> fileContent);
        void DeleteFile(TransferDataModel transferData, string fileExtension);
    }
}
