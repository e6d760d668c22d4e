namespace ZenvoLix.Transfer.Shared;

/// <summary>
/// Represents a Sync Project's block data.
/// </summary>
/// <param name="blockNumber">
/// The number of this Block.
/// </param>
/// <param name="blockChain">
/// This Block's chain string.
/// </param>
/// <param name="previousBlockChain">
/// The previous Block's chain string.
/// </param>
/// <param name="totalBlocks">
/// The total number of Blocks.
/// </param>
internal class BlockData(int blockNumber, string blockChain, string previousBlockChain, int totalBlocks)
{
    /// <summary>
    /// The number of this Block.
    /// </summary>
    public readonly int BlockNumber = blockNumber;

    /// <summary>
    /// This Block's chain string.
    /// </summary>
    public readonly string BlockChain = blockChain;

    /// <summary>
    /// The previous Block's chain string.
    /// </summary>
    public readonly string PreviousBlockChain = previousBlockChain;

    /// <summary>
    /// The total number of Blocks.
    /// </summary>
    public readonly int TotalBlocks = totalBlocks;
}
