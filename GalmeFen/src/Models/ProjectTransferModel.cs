/*
 * Summarizes a project for transfer: its token, name, path and its upload and download amounts,
 * held as double rather than long. The constructor is internal, so only code in the same assembly
 * can create one, and every property is read-only.
 */
namespace GalmeFen.Models;

public class ProjectTransferModel
{
    #region Properties

    public string ProjectUserToken { get; private set; }

    public string ProjectName { get; private set; }

    public string ProjectPath { get; private set; }

    public double UploadAmount { get; private set; }

    public double DownloadAmount { get; private set; }

    #endregion

    #region Constructor

    internal ProjectTransferModel(string projectUserToken, string projectName, string projectPath, double uploadAmount, double downloadAmount)
    {
        ProjectUserToken = projectUserToken;
        ProjectName = projectName;
        ProjectPath = projectPath;
        UploadAmount = uploadAmount;
        DownloadAmount = downloadAmount;
    }

    #endregion
}
