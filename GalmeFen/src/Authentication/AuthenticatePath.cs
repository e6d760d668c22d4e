/*
 * Decides whether a folder may become a project root and returns the first `PathAuthentication`
 * outcome that applies. The checks run in a fixed order. First the data accessor is asked for
 * registered project roots that contain the path (`SubFolder`). Next it is asked for roots that
 * lie inside the path (`ParentFolder`). Then come the home-folder prefix rule (`Restricted`) and
 * the trailing-space rule (`FolderEndsWithSpace`). The sync and async entry points differ only in
 * which accessor call they await. Both SQL queries skip rows whose `ProjectType` starts with
 * `DELETE` and rows whose root equals the path exactly.
 */
using System.Data;
using LorraLix.DataAccess;

namespace GalmeFen.Authentication
{
    internal class AuthenticatePath : IAuthenticatePath
    {
        /// <summary>
        /// Set once by the constructor and used only for the two project-root queries.
        /// </summary>
        private IDataAccessor _dataAccessor;

        private readonly List<Environment.SpecialFolder> partialRestriction = [
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.DesktopDirectory,
            Environment.SpecialFolder.CommonDesktopDirectory,
            Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.MyMusic,
            Environment.SpecialFolder.MyVideos,
            Environment.SpecialFolder.MyPictures,
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.UserProfile
        ];

        public AuthenticatePath(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public PathAuthentication Authenticate(string folderPath)
        {
            try
            {
                //check for partial inclusion first
                var parentPathResult = _dataAccessor.Retrieve(GenerateChildDataRequest(folderPath), "");
                // The first request looks for existing roots that are ancestors of `folderPath`,
                // so a hit means the candidate sits inside a registered project. Because this
                // check runs first, a path that is inside a project and also restricted reports
                // `SubFolder`.
                if (CheckFoundFolderMatch(parentPathResult))
                    return PathAuthentication.SubFolder;

                //checks for parent folder
                var childPathResult = _dataAccessor.Retrieve(GenerateParentDataRequest(folderPath), "");
                // The second request looks for existing roots nested under `folderPath`, so a hit
                // means the candidate would contain a registered project.
                if (CheckFoundFolderMatch(childPathResult))
                    return PathAuthentication.ParentFolder;

                //check for forbidden folders
                if (CheckForFolderRestriction(folderPath))
                    return PathAuthentication.Restricted;

                //check for spaces
                if (CheckFolderSpaces(folderPath))
                    return PathAuthentication.FolderEndsWithSpace;

                return PathAuthentication.Allowed;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Same sequence and outcomes as `Authenticate`, with the two database lookups awaited.
        /// </summary>
        public async Task<PathAuthentication> AuthenticateAsync(string folderPath)
        {
            try
            {
                //check for partial inclusion first
                var parentPathResult = await _dataAccessor.RetrieveAsync(GenerateChildDataRequest(folderPath), "");
                if (CheckFoundFolderMatch(parentPathResult))
                    return PathAuthentication.SubFolder;

                //checks for parent folder
                var childPathResult = await _dataAccessor.RetrieveAsync(GenerateParentDataRequest(folderPath), "");
                if (CheckFoundFolderMatch(childPathResult))
                    return PathAuthentication.ParentFolder;

                //check for forbidden folders
                if (CheckForFolderRestriction(folderPath))
                    return PathAuthentication.Restricted;

                //check for spaces
                if (CheckFolderSpaces(folderPath))
                    return PathAuthentication.FolderEndsWithSpace;

                return PathAuthentication.Allowed;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Builds a query that matches when `$folderPath` starts with a stored `LocalRootFolder`
        /// plus a separator. The stored root has `!`, `%` and `_` escaped so that they match
        /// literally. `!` is doubled first so that the escapes added afterwards are not doubled
        /// again. For example, root `/Users/a/Proj_1` gives the pattern `/Users/a/Proj!_1/%`. That
        /// pattern matches `/Users/a/Proj_1/src`, but not `/Users/a/ProjX1/src`, and not
        /// `/Users/a/Proj_10`, because of the appended separator.
        /// </summary>
        private DataRequest GenerateChildDataRequest(string folderPath)
        {
            try
            {
                var request = new DataRequest(
                    $@"
                    SELECT
                        LocalRootFolder AS FoundFolder
                    FROM
                        zp_Projects
                    WHERE
                        $folderPath LIKE REPLACE(REPLACE(REPLACE(LocalRootFolder, '!', '!!'), '%', '!%'), '_', '!_') || '{Path.DirectorySeparatorChar}%' ESCAPE '!'
                        AND LocalRootFolder <> $folderPath
                        AND ProjectType NOT LIKE 'DELETE%'
                    ;",
                    [
                        new DataParameter { Key = "$folderPath", Value = folderPath }
                    ],
                    null
                );

                return request;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Mirror of the child query: the candidate path is escaped and turned into the pattern,
        /// and each stored root plus a separator is tested against it. Path `/Users/a/Work` becomes
        /// `/Users/a/Work/%`, which matches root `/Users/a/Work/Proj` (tested as
        /// `/Users/a/Work/Proj/`). The separator stops `/Users/a/Workshop` from matching. The
        /// `&lt;&gt;` clause stops the root that equals the path from matching.
        /// </summary>
        private DataRequest GenerateParentDataRequest(string folderPath)
        {
            try
            {
                var request = new DataRequest(
                    @$"
                    SELECT
                        LocalRootFolder AS FoundFolder
                    FROM
                        zp_Projects
                    WHERE
                        LocalRootFolder || '{Path.DirectorySeparatorChar}' LIKE REPLACE(REPLACE(REPLACE($folderPath, '!', '!!'), '%', '!%'), '_', '!_') || '{Path.DirectorySeparatorChar}%' ESCAPE '!'
                        AND LocalRootFolder <> $folderPath
                        AND ProjectType NOT LIKE 'DELETE%'
                    ;",
                    [
                        new DataParameter { Key = "$folderPath", Value = folderPath }
                    ],
                    null
                );

                return request;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// A hit is any row in the first table. A null result, a result with no tables, or an empty
        /// first table all count as no match.
        /// </summary>
        private bool CheckFoundFolderMatch(DataSet folderData)
        {
            try
            {
                if (folderData == null || folderData.Tables.Count == 0 || folderData.Tables[0].Rows.Count == 0)
                    return false;

                return true;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Returns true (restricted) unless the path begins, case-insensitively, with one of the
        /// allowed prefixes and does not begin with the application-data folder. Each allowed
        /// prefix ends in a separator, so only folders beneath these locations qualify.
        /// `/Users/a/Documents/Game` passes, but `/Users/a/Documents` itself is restricted, as is
        /// anything outside the home subfolders and `/Volumes/`.
        /// </summary>
        private bool CheckForFolderRestriction(string folderPath)
        {
            try
            {
                var userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string[] allowedFolderPrefixes = [
                    $"{userDirectory}{Path.DirectorySeparatorChar}Desktop{Path.DirectorySeparatorChar}",
                    $"{userDirectory}{Path.DirectorySeparatorChar}Documents{Path.DirectorySeparatorChar}",
                    $"{userDirectory}{Path.DirectorySeparatorChar}Movies{Path.DirectorySeparatorChar}",
                    $"{userDirectory}{Path.DirectorySeparatorChar}Music{Path.DirectorySeparatorChar}",
                    $"{userDirectory}{Path.DirectorySeparatorChar}Pictures{Path.DirectorySeparatorChar}",
                    $"{userDirectory}{Path.DirectorySeparatorChar}Public{Path.DirectorySeparatorChar}",
                    $"{Path.DirectorySeparatorChar}Volumes{Path.DirectorySeparatorChar}"
                ];

                bool foundPartial = false;
                foreach (var allowedPrefix in allowedFolderPrefixes)
                {
                    if (folderPath.StartsWith(allowedPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        foundPartial = true;
                        break;
                    }
                }

                // A path under none of the allowed prefixes is refused straight away.
                if (!foundPartial)
                    return true;

                // `DoNotVerify` returns the application-data path even when that folder does not
                // exist. A path under it is restricted even if it also matched an allowed prefix
                // above.
                string[] refusedFolderPrefixes = [
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify)
                ];

                // Reused as "not refused"; it is cleared only when a refused prefix
                // matches.
                foundPartial = true;
                foreach (var refusedPrefix in refusedFolderPrefixes)
                {
                    if (folderPath.StartsWith(refusedPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        foundPartial = false;
                        break;
                    }
                }

                if (!foundPartial)
                    return true;

                return false;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Splits the path on the platform separator and flags it if any segment ends with a space.
        /// For example, `/Users/a/My Game /Assets` is flagged because of `My Game `, while `My
        /// Game` with only an inner space is not. The empty segment produced by a leading separator
        /// is never flagged.
        /// </summary>
        private bool CheckFolderSpaces(string folderPath)
        {
            var lastLetters = folderPath.Split(Path.DirectorySeparatorChar);
            foreach (var section in lastLetters)
            {
                if (section.EndsWith(' '))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
