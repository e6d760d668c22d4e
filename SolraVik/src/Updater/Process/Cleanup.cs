/*
 * Deletes a patch working folder and everything under it on a thread-pool thread. A folder that
 * does not exist counts as success, any delete error is rethrown as an exception, and a completed
 * call always returns true.
 */
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    internal interface ICleanup
    {
        Task<bool> CleanupAsync(string folderPath, PatchDetails patchDetails);

    }

    internal class Cleanup : ICleanup
    {

        /// <summary>
        /// patchDetails is never read, so the final cleanup can pass null.
        /// </summary>
        public async Task<bool> CleanupAsync(string folderPath, PatchDetails patchDetails)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (Directory.Exists(folderPath))
                    {
                        Directory.Delete(folderPath, true);
                    }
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
