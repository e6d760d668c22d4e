/*
 * Unpacks a patch's core archive, saved as the version token plus .zip inside CorePath, into that
 * same folder on a thread-pool thread and overwrites existing files. The patch retriever must
 * download the archive first. A missing or corrupt archive throws, and a completed call always
 * returns true.
 */
using System.IO.Compression;
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    internal interface ICoreProcessor
    {
        Task<bool> ProcessAsync(PatchDetails patchDetails);

    }

    internal class CoreProcessor : ICoreProcessor
    {

        public async Task<bool> ProcessAsync(PatchDetails patchDetails)
        {
            try
            {
                await Task.Run(() =>
                {
                    var _zipPath = Path.Combine(patchDetails.CorePath, patchDetails.VersionToken + ".zip");

                    ZipFile.ExtractToDirectory(_zipPath, patchDetails.CorePath, true);
                });
            }
            catch
            {
                throw;
            }

            return true;
        }

    }

}
