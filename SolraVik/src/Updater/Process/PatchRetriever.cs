/*
 * Downloads a patch's core and resource archives over HTTP from a folder based on the status web
 * service address. Each archive is saved as the token plus .zip in the patch's Core or Resources
 * folder, where the two processors expect it. The core archive is fetched only when ApplyCore is
 * set, so HasCore alone never causes a download.
 */
using LorraLix.Models;
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    internal interface IPatchRetriever
    {
        Task<bool> RetrieveAsync(PatchDetails patchDetails, Settings settings);

    }

    internal class PatchRetriever : IPatchRetriever
    {

        public async Task<bool> RetrieveAsync(PatchDetails patchDetails, Settings settings)
        {
            try
            {
                // A patch that applies no core and has no resources succeeds without any network
                // call.
                if(patchDetails.ApplyCore is false && patchDetails.HasResources is false)
                {
                    return true;
                }

                // The base address is the service endpoint with its status-service path removed,
                // followed by the encoded updates folder name and the token. For token X, the
                // archives are read from {base}/Core/X.zip and {base}/Resources/X.zip.
                string _baseURL = string.Format("{0}Pelmerex%20Updates/{1}",
                                                                settings.StatusWebserviceConnection.EndPoint.Replace("PelmerexStatus/PelmerexStatus.asmx", ""),
                                                                patchDetails.VersionToken);

                using (HttpClient _client = new HttpClient())
                {
                    // process core
                    if (patchDetails.ApplyCore)
                    {
                        // create folder
                        Directory.CreateDirectory(patchDetails.CorePath);

                        // get zip file
                        var _coreURL = string.Format("{0}/{1}/{2}.zip", _baseURL, "Core", patchDetails.VersionToken);
                        var _allContacts = await _client.GetAsync(_coreURL);

                        //Create the file
                        using var _fileItem = new FileStream(Path.Combine(patchDetails.CorePath, patchDetails.VersionToken + ".zip"), FileMode.Create);
                        // FileMode.Create overwrites an archive left from an earlier run. The
                        // stream is disposed when this if block ends, before the resources
                        // download starts.
                        await _allContacts.Content.CopyToAsync(_fileItem);
                    }

                    // process resources
                    if (patchDetails.HasResources)
                    {
                        // create folder
                        Directory.CreateDirectory(patchDetails.ResourcesPath);

                        // get zip file
                        var _resourcesURL = string.Format("{0}/{1}/{2}.zip", _baseURL, "Resources", patchDetails.VersionToken);
                        var _allContacts = await _client.GetAsync(_resourcesURL);

                        //Create the file
                        using var _fileItem = new FileStream(Path.Combine(patchDetails.ResourcesPath, patchDetails.VersionToken + ".zip"), FileMode.Create);
                        await _allContacts.Content.CopyToAsync(_fileItem);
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
