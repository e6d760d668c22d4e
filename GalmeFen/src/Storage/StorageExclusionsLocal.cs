/*
 * Loads exclusion rules for a project from a text file under the local application data folder and
 * inserts them into zp_Projects_Exclusions. SetExclude and SetExcludeAsync read the file the same
 * way and differ only in calling Execute or ExecuteAsync. Both pass the lines to
 * GetProjectExclusionRequest, which builds one insert per well-formed line. A missing file writes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using LorraLix.DataAccess;

namespace GalmeFen.Storage
{
    internal class StorageExclusionsLocal : IStorageExclusionsLocal
    {
        private IDataAccessor dataAccessor;

        public StorageExclusionsLocal(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public void SetExclude(string projectUserToken, string exclude, string targetPlatform)
        {
            // The file lives at LocalApplicationData/FenroNia/Resources/Exclude_{exclude}.txt, where
            // the app's start copies it.
            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia", "Resources");
            // The exclude argument picks the file, e.g. "web" reads Exclude_web.txt.
            var excludePath = Path.Combine(basePath, "Exclude_" + exclude + ".txt");

            try
            {
                // Load exclusions from file, if it exists
                var allExcludes = Array.Empty<String>();
                if (File.Exists(excludePath))
                {
                    using StreamReader file = File.OpenText(excludePath);
                    // Lines are split on Environment.NewLine, so the file's line endings must
                    // match the platform's to give one entry per line; an empty file still yields
                    // one empty entry.
                    allExcludes = file.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                }

                // Do we have any exclusions?
                if (allExcludes.Length != 0)
                {
                    // Split always returns at least one entry, so this runs whenever the file
                    // exists, possibly with an empty request list; all requests go to the accessor
                    // in one call.
                    dataAccessor.Execute(GetProjectExclusionRequest(projectUserToken, allExcludes), "");
                }

            }
            catch
            {
                throw;
            }
        }

        public async Task SetExcludeAsync(string projectUserToken, string exclude, string targetPlatform)
        {
            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia", "Resources");
            var excludePath = Path.Combine(basePath, "Exclude_" + exclude + ".txt");

            try
            {
                // Load exclusions from file, if it exists
                var allExcludes = Array.Empty<String>();
                if (File.Exists(excludePath))
                {
                    using StreamReader file = File.OpenText(excludePath);
                    allExcludes = file.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                }

                // Do we have any exclusions?
                if (allExcludes.Length != 0)
                {
                    await dataAccessor.ExecuteAsync(GetProjectExclusionRequest(projectUserToken, allExcludes), "");
                }

            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Turns each exclusion line into its own parameterised insert request; lines that don't
        /// parse are dropped silently.
        /// </summary>
        private List<DataRequest> GetProjectExclusionRequest(string projectUserToken, string[] allExcludes)
        {
            var requests = new List<DataRequest>();

            try
            {
                var exparams = new List<DataParameter>();
                // INSERT ... SELECT takes ProjectID from every project row matching the token, so
                // an unknown token inserts nothing.
                var exquery = @"
                    INSERT INTO zp_Projects_Exclusions (ProjectID, ExcludedFolder, ExcludedExtension, ExcludedFile)
                    SELECT
                        ProjectID,
                        $excludeFolder,
                        $excludeExtension,
                        $excludeFile
                    FROM
                        zp_Projects
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                foreach (var exclude in allExcludes)
                {
                    // Backslashes become the platform separator before splitting, e.g.
                    // "bin\obj,.dll," gives "bin/obj", ".dll" and an empty file part on Linux.
                    var parts = exclude.Replace('\\', Path.DirectorySeparatorChar).Split(',');

                    // Only lines with exactly two commas are used; blank lines and lines with more
                    // or fewer fields are skipped.
                    if (parts.Length == 3)
                    {
                        // A fresh list per line keeps each request's parameters separate; the
                        // token is upper-cased before binding.
                        exparams = new List<DataParameter>() {
                            new DataParameter { Key = "$projectUserToken", Value = projectUserToken.ToString().ToUpper() },
                            new DataParameter { Key = "$excludeFolder", Value = parts[0] },
                            new DataParameter { Key = "$excludeExtension", Value = parts[1] },
                            new DataParameter { Key = "$excludeFile", Value = parts[2] }
                        };

                        requests.Add(new DataRequest(exquery, exparams));
                    }
                }

                return requests;
            }
            catch
            {
                throw;
            }
        }

    }
}
