/*
 * Answers whether a folder path is the local root of a project not marked for deletion, or lies
 * anywhere below one. It does this by running one parameterised query through the injected data
 * accessor. The blocking and awaitable checks both build that query through GetMatchingFolder, and
 * both treat any returned row as "in use". No state is kept between calls, so the checks can run
 * in any order.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using LorraLix;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    /// <summary>
    /// Checks whether a folder already belongs to a project that is not being deleted.
    /// </summary>
    internal class ProjectCheckFolderInUseLocal : IProjectCheckFolderInUseLocal
    {
 
        /// <summary>
        /// Set once by the constructor and shared by both checks.
        /// </summary>
        private IDataAccessor dataAccessor;

        public ProjectCheckFolderInUseLocal(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }
         
         
        public bool FolderInUse(string folderPath)
        {
            try
            {
                var findFoldersResult = dataAccessor.Retrieve(GetMatchingFolder(folderPath), "");

                // Any matching row means the folder is in use, including when the path matches
                // several projects, for example nested roots.
                if ((findFoldersResult.Tables.Count > 0) && (findFoldersResult.Tables[0].Rows.Count >= 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // The bare rethrow keeps the original stack trace, so data access errors reach the
                // caller unchanged instead of being read as "not in use".
                throw;
            }
        }
        
        public async Task<bool> FolderInUseAsync(string folderPath)
        {
            try
            {
                // Uses the same request and the same any-row rule as FolderInUse, so both give the
                // same answer for the same path.
                var findFoldersResult = await dataAccessor.RetrieveAsync(GetMatchingFolder(folderPath), "");

                if ((findFoldersResult.Tables.Count > 0) && (findFoldersResult.Tables[0].Rows.Count >= 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        private DataRequest GetMatchingFolder(string folderPath)
        {
            // The LIKE branch matches paths below a root. It escapes '!' first, then '%' and '_',
            // with '!' as the escape character, so escapes added later are not doubled. It then
            // appends the separator and '%'. Example: the root "/data/p_1" becomes "/data/p!_1/%",
            // which matches "/data/p_1/src" but not "/data/px1/src" or "/data/p_10".
            var sql = @"
                SELECT
                    1
                FROM
                    zp_Projects
                WHERE
                    (
                        $folderPath = LocalRootFolder
                        OR $folderPath LIKE REPLACE(REPLACE(REPLACE(LocalRootFolder, '!', '!!'), '%', '!%'), '_', '!_') || '" + Path.DirectorySeparatorChar + @"%' ESCAPE '!'
                    )
                    AND
                    ProjectType NOT LIKE 'DELETE%'
                ;";
            // The key must match the $folderPath placeholder, which the SQL uses twice but binds
            // from this single parameter.
            var param = new List<DataParameter> {
                new DataParameter { Key = "$folderPath", Value = folderPath }
            };

            return new DataRequest(sql, param);

        }
        
    }
}
