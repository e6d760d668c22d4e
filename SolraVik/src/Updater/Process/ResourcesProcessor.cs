/*
 * Applies a patch's resources. It unpacks the downloaded resources archive into the Resources
 * folder, then passes each extracted database script file to DatabaseData. PatchRetriever must
 * have saved the archive there first. Extraction overwrites existing files, errors are rethrown,
 * and the first script that returns false stops processing and returns false.
 */
using System.IO.Compression;
using SolraVik.Models;
using SolraVik.Updater.Resources;


namespace SolraVik.Updater.Process
{

    internal interface IResourcesProcessor
    {
        Task<bool> ProcessAsync(PatchDetails patchDetails);

    }

    internal class ResourcesProcessor : IResourcesProcessor
    {
        private readonly IDatabaseData _databaseData;


        public ResourcesProcessor(IDatabaseData _databaseData)
        {
            this._databaseData = _databaseData;
        }


        public async Task<bool> ProcessAsync(PatchDetails patchDetails)
        {
            try
            {
                var _zipPath = Path.Combine(patchDetails.ResourcesPath, patchDetails.VersionToken + ".zip");

                ZipFile.ExtractToDirectory(_zipPath, patchDetails.ResourcesPath, true);

                // process extracted resources
                var _fileList = Directory.GetFiles(patchDetails.ResourcesPath, "*.*", SearchOption.AllDirectories);

                // The search is recursive and also finds the archive itself. Only files whose
                // extension is exactly .pelmerexdb, in the same letter case, are run, in the order
                // GetFiles returns them.
                foreach (string _filePath in _fileList)
                {
                    var _file = new FileInfo(_filePath);

                    // apply database resources
                    if (_file.Extension == ".pelmerexdb")
                    {
                        if (!await _databaseData.ProcessAsync(_filePath))
                        {
                            return false; // data failed to finalise
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            return true;
        }

    }

}
