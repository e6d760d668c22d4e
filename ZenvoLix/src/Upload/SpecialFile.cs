using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Represents an object that handles the TXT special zp files.
/// </summary>
/// <remarks>
/// Instanced 1 per Transfer; disposed after every thrown exception or
/// at the end of OutputBuildProcessor.Process().
/// </remarks>
internal class SpecialFile : ISpecialFile
{
    /// <inheritdoc/>
    public string CreateFile(TransferDataModel transferData, string fileExtension,
        List<string> fileContent)
    {
        try
        {
            // Path layout is TempFolderPath/Token/Token.Extension; for token "abc" and
            // "zpdeletefiles" it ends in abc/abc.zpdeletefiles.
            string filePath = Path.Combine(transferData.Settings.TempFolderPath,
                transferData.TransferToken,
                $"{transferData.TransferToken}.{fileExtension}");

            string? directoryPath = Path.GetDirectoryName(filePath);
            if (directoryPath != null)
            {
                // CreateDirectory does nothing if the folder already exists, so repeated calls are
                // harmless.
                Directory.CreateDirectory(directoryPath);
            }

            // A stale file from an earlier run is removed first; writing over an existing hidden
            // file can fail on Windows.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // One entry per line; an empty list writes an empty file.
            File.WriteAllLines(filePath, fileContent);
            File.SetAttributes(filePath, FileAttributes.Hidden);

            return filePath;
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc/>
    public void DeleteFile(TransferDataModel transferData, string fileExtension)
    {
        // Must build the exact path CreateFile uses, or the hidden file is left behind.
        string filePath = Path.Combine(transferData.Settings.TempFolderPath,
            transferData.TransferToken,
            $"{transferData.TransferToken}.{fileExtension}");

        // A missing file is not an error.
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }
}
