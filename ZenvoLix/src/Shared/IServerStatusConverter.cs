/*
 * Declares turning an input string into a ServerStatusData value.
 */
namespace ZenvoLix.Transfer.Shared
{
    internal interface IServerStatusConverter
    {
        ServerStatusData Convert(string input);
    }
}
