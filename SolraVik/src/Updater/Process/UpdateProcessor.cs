/*
 * Runs a whole update from a starting version to a target version; it is the updater's only public
 * entry point. It fetches the manifest, then handles the patches in manifest order: download,
 * apply resources, record the version in the settings table, and delete the patch's working folder
 * before moving on. The first step that returns false ends the run with Fail, an empty manifest
 * gives OldVersion, and exceptions from any step reach the caller.
 */
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    public interface IUpdateProcessor
    {
        Task<UpdateResult> UpdateAsync(string startPatchToken, string targetPatchToken, LorraLix.Models.Settings settings);

    }

    internal class UpdateProcessor : IUpdateProcessor
    {
        private readonly IManifestRetriever _manifestRetriever;
        private readonly IPatchRetriever _patchRetriever;
        private readonly IResourcesProcessor _resourceProcessor;
        private readonly IPatchFinaliser _patchFinaliser;
        private readonly ICleanup _cleanup;


        public UpdateProcessor(IManifestRetriever _manifestRetriever,
                               IPatchRetriever _patchRetriever,
                               IResourcesProcessor _resourceProcessor,
                               IPatchFinaliser _patchFinaliser,
                               ICleanup _cleanup)
        {
            this._manifestRetriever = _manifestRetriever;
            this._patchRetriever = _patchRetriever;
            this._resourceProcessor = _resourceProcessor;
            this._patchFinaliser = _patchFinaliser;
            this._cleanup = _cleanup;
        }


        public async Task<UpdateResult> UpdateAsync(string startPatchToken, string targetPatchToken, LorraLix.Models.Settings settings)
        {
            try
            {
                #region get manifest
                // This call also sets the ApplyCore flags, which decide what the retriever
                // downloads for each patch.
                var _manifest = await _manifestRetriever.RetrieveManifestAsync(startPatchToken, targetPatchToken, settings);
                
                if (_manifest.Count == 0)
                {
                    // target in manifest not found, most likely there is a problem with local database version
                    return UpdateResult.OldVersion;
                }

                #endregion

                #region loop through each applicable patch
                // The order in this loop matters. Resources need the downloaded archive, and the
                // stored version moves forward only after a patch's resources are applied, so a
                // failed run leaves the last fully applied patch recorded.
                foreach(var _patch in _manifest)
                {
                    // Get patch data from internet for all but starting version, returns false when there is a failure
                    if (_patch.VersionToken != startPatchToken && !await _patchRetriever.RetrieveAsync(_patch, settings))
                    {
                        return UpdateResult.Fail;
                    }

                    // process resources
                    if (_patch.HasResources)
                    {
                        // note that this can extract any zipped folder structure into the final Pelmerex file folder structure
                        // ie pelmerex.db is located in Pelmerex root

                        // Process resources, returns false when there is a failure
                        if (!await _resourceProcessor.ProcessAsync(_patch))
                        {
                            return UpdateResult.Fail;
                        }
                    }

                    // update applications version
                    if (!await _patchFinaliser.FinaliseAsync(_patch))
                    {
                        return UpdateResult.Fail;
                    }

                    // perform patch cleanup
                    if (!await _cleanup.CleanupAsync(_patch.PatchPath, _patch))
                    {
                        return UpdateResult.Fail;
                    }
                }
                #endregion

                // Cleanup update
                if (!await _cleanup.CleanupAsync(Path.Combine(settings.TempFolderPath, "Patch"), null)) {
                    return UpdateResult.Fail;
                }

            }
            catch
            {
                throw;
            }

            // Success is returned only after every patch has been handled and the shared Patch
            // folder under the temp path has been deleted. The final cleanup passes null details,
            // which Cleanup never reads.
            return UpdateResult.Success;
        }

    }

}
