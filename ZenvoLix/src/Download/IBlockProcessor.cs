/*
 * Declares download block processing; Upload.IBlockProcessor shares this interface name.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    public interface IBlockProcessor
    {
        bool Process(TransferDataModel transferData);
    }
}
