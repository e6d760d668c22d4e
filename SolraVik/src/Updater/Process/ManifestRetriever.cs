/*
 * Asks the status web service for the patches between a starting version and a target version and
 * turns each returned row into a PatchDetails. It then marks the patches whose core archive must
 * be applied, which decides what PatchRetriever downloads. An empty list means the manifest could
 * not be used, and the update processor treats that as an old local version. Request and
 * conversion errors are rethrown.
 */
using System.Data;
using LorraLix.ExternalAccess;
using LorraLix.Models;
using LorraLix.DataProcessing;
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    internal interface IManifestRetriever
    {
        Task<List<PatchDetails>> RetrieveManifestAsync(string startPatchToken, string targetPatchToken, Settings settings);

    }

    internal class ManifestRetriever : IManifestRetriever
    {
        private readonly IExternalAccessor _externalAccess;
        private readonly IStringToDataSet _stringToDataSet;


        public ManifestRetriever(IExternalAccessor _externalAccess, IStringToDataSet _stringToDataSet)
        {
            this._externalAccess = _externalAccess;
            this._stringToDataSet = _stringToDataSet;
        }


        public async Task<List<PatchDetails>> RetrieveManifestAsync(string startPatchToken, string targetPatchToken, Settings settings)
        {
            try
            {
                #region get raw manifest
                var _parameters = new Dictionary<string, string>
                {
                    { "currentVersion", startPatchToken },
                    { "latestVersion", targetPatchToken }
                };

                // Sends the two tokens as currentVersion and latestVersion to GetUpdateManifest,
                // converts the reply text into a DataSet, and reads only its first table.
                var _rawManifest = await _externalAccess.MakeRequestAsync("GetUpdateManifest",
                                                                          _parameters,
                                                                          settings.StatusWebserviceConnection);
                var _manifest = _stringToDataSet.Convert(_rawManifest);
                #endregion

                #region process manifest
                // A reply with no tables is reported as an empty list instead of an exception.
                if (_manifest.Tables.Count == 0)
                {
                    return new List<PatchDetails>();
                }
                
                var _result = new List<PatchDetails>();

                foreach (DataRow _row in _manifest.Tables[0].Rows)
                {
                    // Columns are read by name, so a missing column throws from the indexer. A
                    // null string in any field makes the whole manifest unusable instead of
                    // skipping just that row.
                    string? _versionToken = _row["VersionToken"].ToString();
                    if (_versionToken is null)
                    {
                        // no patch token found though there should be
                        return new List<PatchDetails>();
                    }

                    string? _versionNumber = _row["VersionNumber"].ToString();
                    if (_versionNumber is null)
                    {
                        // no version number found though there should be
                        return new List<PatchDetails>();
                    }

                    string? _hasCore = _row["HasCore"].ToString();
                    if (_hasCore is null)
                    {
                        // hascore not found though should be
                        return new List<PatchDetails>();
                    }

                    string? _requiresCore = _row["RequiresCore"].ToString();
                    if (_requiresCore is null)
                    {
                        // requirescore not found though should be
                        return new List<PatchDetails>();
                    }
                    
                    string? _hasResources = _row["HasResources"].ToString();
                    if (_hasResources is null)
                    {
                        // hasresources not found though should be
                        return new List<PatchDetails>();
                    }

                    // A flag is true only for the text "true" in any letter case; any other value,
                    // including empty, gives false. Entries keep the manifest's row order.
                    _result.Add(new PatchDetails(_versionToken,
                                                 _versionNumber,
                                                 _hasCore.Equals("true", StringComparison.CurrentCultureIgnoreCase),
                                                 _requiresCore.Equals("true", StringComparison.CurrentCultureIgnoreCase),
                                                 _hasResources.Equals("true", StringComparison.CurrentCultureIgnoreCase),
                                                 settings));
                }


                // work through the manifest in reverse, identifying the patches that need a new core
                var _foundRequired = false;
                // Every RequiresCore entry is marked. A HasCore-only entry is marked only if no
                // later entry has been marked yet. Example: A(HasCore), B(RequiresCore),
                // C(HasCore): C is marked first, then B because it requires a core, and A is
                // skipped, giving A false, B true, C true.
                for (int i = _result.Count - 1; i >= 0; i--)
                {
                    if (_result[i].RequiresCore) 
                    {
                        _result[i].ApplyCore = true;
                        _foundRequired = true;
                    }
                    else if (!_foundRequired && _result[i].HasCore)
                    {
                        _result[i].ApplyCore = true;
                        _foundRequired = true;
                    }
                }
                #endregion

                return _result;
            }
            catch
            {
                throw;
            }
        }

    }

}
