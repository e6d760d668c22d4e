/*
 * Defines sort direction; IBlockDataRetriever.GetBlockData uses Ascending as its default.
 */
namespace ZenvoLix.Transfer.Shared
{
    internal enum Ordering
    {
        Ascending, Descending
    }
}
