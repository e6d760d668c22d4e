/*
 * Writes the transfer's zip file, named after the token inside the token's temp folder, from a
 * list of paths, replacing any earlier file of that name. Files under the project folder go in
 * under their path relative to that folder, using '\' as the separator. Other paths are added by
 * file name only, and only when they have one of the three listed folder or delete-list extensions
 * and the file exists. Anything else, such as a project file that no longer exists, is skipped
 * without error. Progress is reported for each path, and a critical error stops the build.
 */
using System.IO.Compression;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Upload;

internal class OutputBuilder : IOutputBuilder
{
    private readonly ISubStageProcessor _subStageProcessor;
    private readonly IErrorHandler _errorHandler;
    private const string FileType = ".zip";

    public OutputBuilder(ISubStageProcessor _subStageProcessor, IErrorHandler _errorHandler)
    {
        this._subStageProcessor = _subStageProcessor;
        this._errorHandler = _errorHandler;
    }

    /// <summary>
    /// Build the output for the transfer
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <param name="outputData">The output data model</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void BuildOutput(TransferDataModel transferData, List<string> outputData)
    {
        try
        {
            string outputFile = Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken, transferData.TransferToken + OutputBuilder.FileType);
            
            string? tempFolderPath = Path.GetDirectoryName(outputFile);
            if (tempFolderPath == null) 
            {
                return;
            }

            // Creates the token folder and any missing parents, and does nothing if it already
            // exists.
            Directory.CreateDirectory(tempFolderPath);

            // ZipFile.Open in Create mode throws if the file exists, so a zip left by an earlier
            // run is removed first.
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }

            using (ZipArchive archive = ZipFile.Open(outputFile, ZipArchiveMode.Create))
            {                
                for (int i = 0; i < outputData.Count; i++)
                {
                    if (_errorHandler.GetErrorData(transferData).IsCritical)
                    {
                        throw new PelmerexStoppedException();
                    }

                    // Reports the path as the message, with the list count as the total and a
                    // 1-based position.
                    _subStageProcessor.AddMessage(transferData, outputData[i], outputData.Count, i+1);

                    string output_exstension = Path.GetExtension(outputData[i]);

                    // The folder part of a project file's path comes upper-cased from the folder
                    // rows, so where the file system minds case each name below the project folder
                    // is looked up ignoring it.
                    string filePath = !outputData[i].StartsWith(transferData.ProjectFolder) || File.Exists(outputData[i]) ? outputData[i]
                        : outputData[i][transferData.ProjectFolder.Length..].Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries).Aggregate(transferData.ProjectFolder,
                            (folder, name) => (Directory.Exists(folder) ? Directory.EnumerateFileSystemEntries(folder).FirstOrDefault(entry => Path.GetFileName(entry).Equals(name, StringComparison.OrdinalIgnoreCase)) : null) ?? Path.Combine(folder, name));

                    // The Contains check lets the resolved path through even when its case differs
                    // from the listed path.
                    if (filePath.Contains(transferData.ProjectFolder) && File.Exists(filePath))
                    {
                        string entryName = filePath.Replace(transferData.ProjectFolder, "");
                        if (entryName.StartsWith(Path.DirectorySeparatorChar))
                        {
                            entryName = entryName[1..];
                        }
                        
                        // Entries always use '\' whatever the host separator is. For example, with
                        // project folder /home/u/P, the file /home/u/P/A/x.txt becomes the entry
                        // A\x.txt.
                        entryName = entryName.Replace(Path.DirectorySeparatorChar, '\\');
                        archive.CreateEntryFromFile(filePath, entryName, CompressionLevel.Optimal);
                    }
                    else if (output_exstension == ".zpuploadfolders" || output_exstension == ".zpdeletefolders" || output_exstension == ".zpdeletefiles")
                    {
                        if (File.Exists(outputData[i]))
                        {
                            // Helper files go in at the archive root, under their file name alone.
                            archive.CreateEntryFromFile(outputData[i], Path.GetFileName(outputData[i]), CompressionLevel.Optimal);
                        }
                    }
                }
            }
        }
        catch
        {
            throw;
        }
    }
}
