namespace LorraLix.Encryption
{
    /// <summary>
    /// Supplies entropy bytes for encryption.
    /// </summary>
    public interface IGenerateEntropy
    {
        /// <summary>
        /// Get the entropy.
        /// </summary>
        /// <returns> The entropy. </returns>
        byte[] Generate();
    }
}
