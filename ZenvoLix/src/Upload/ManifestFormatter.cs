namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Joins the chain strings into a single base64 payload.
/// </summary>
internal class ManifestFormatter : IManifestFormatter
{
    /// <summary>
    /// Format the manifest ready for encryption and sending
    /// </summary>
    /// <param name="manifestData">The manifest blockChain data</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="Exception"></exception>
    public string Format(List<string> manifestData)
    {
        ArgumentNullException.ThrowIfNull(manifestData);

        try
        {
            using MemoryStream stream = new MemoryStream();
            // BinaryWriter puts a length prefix before each string, so the receiver can split the
            // payload back into its entries.
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (string string_data in manifestData)
                {
                    writer.Write(string_data);
                }
            }

            // The writer is disposed before this line, so its data has been flushed into the
            // stream before it is read.
            return Convert.ToBase64String(stream.ToArray());
        }
        catch
        {
            throw;
        }
    }
}
