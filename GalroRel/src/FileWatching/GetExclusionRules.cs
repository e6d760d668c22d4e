/*
 * Loads a project's exclusion rules from zp_Projects_Exclusions into an ExclusionRules object.
 * Each row can fill any of the three columns. Folder and file entries are made absolute under the
 * project's local path, extensions are kept as stored, and null or empty cells are skipped.
 */
using System.Data;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

internal class GetExclusionRules : IGetExclusionRules
{
    private readonly IDataAccessor _dataAccessor;

    public GetExclusionRules(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    public ExclusionRules GetRules(ProjectData projectData)
    {
        try
        {
            var result = new ExclusionRules();

            // get rules from database
            string sql = """
                SELECT 
                    ExcludedFolder,
                    ExcludedExtension,
                    ExcludedFile
                FROM
                    zp_Projects_Exclusions
                WHERE
                    ProjectID = $projectID
                ;
            """;
            List<DataParameter> parameters = new()
            {
                new DataParameter { Key = "$projectID", Value = projectData.ProjectID}
            };
            DataSet ds = _dataAccessor.Retrieve(new DataRequest(sql, parameters), "");
            if (ds is null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                // No rows gives an empty rule set, so nothing is excluded.
                return new ExclusionRules();
            }

            // add rules to results
            foreach (DataRow dataRow in ds.Tables[0].Rows)
            {
                // A database null turns into an empty string here, which the IsNullOrEmpty checks
                // below then skip.
                string? folder = dataRow["ExcludedFolder"].ToString();
                string? extension = dataRow["ExcludedExtension"].ToString();
                string? file = dataRow["ExcludedFile"].ToString();
                if (!string.IsNullOrEmpty(folder))
                {
                    // GetFullPath joins the entry to LocalPath and normalizes the result. Example:
                    // LocalPath /proj with folder bin/../obj gives /proj/obj.
                    folder = Path.GetFullPath($"{projectData.LocalPath}{Path.DirectorySeparatorChar}{folder}");
                    result.FolderRules.Add(folder);
                }
                if (!string.IsNullOrEmpty(extension))
                {
                    // Extensions are stored exactly as read, with no dot added and no change of
                    // case.
                    result.ExtensionRules.Add(extension);
                }
                if (!string.IsNullOrEmpty(file))
                {
                    file = Path.GetFullPath($"{projectData.LocalPath}{Path.DirectorySeparatorChar}{file}");
                    result.FileRules.Add(file);
                }
            }

            return result;

        }
        catch
        {
            throw;
        }
    }
}
