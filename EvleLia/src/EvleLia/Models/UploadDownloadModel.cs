using System.ComponentModel;
using GalmeFen.Models;

namespace EvleLia.Models;

/// <summary>
/// One row of the uploads and downloads list: a project with what it has to upload and download.
/// The row's buttons bind to UploadData and DownloadData.
/// </summary>
public class UploadDownloadModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// A project whose last transfer failed critically brings the amount of that transfer along.
    /// </summary>
    public UploadDownloadModel(ProjectModel project)
    {
        ProjectUserToken = project.ProjectUserToken;
        DisplayName = project.DisplayName;
        ProjectFolder = project.ProjectFolder;
        UploadData = new TransferAvailableModel(project.UploadAmount, project.UploadTransferAmount);
        DownloadData = new TransferAvailableModel(project.DownloadAmount, project.DownloadTransferAmount);
        SetCriticalErrorStatus(project.LastTransferCriticalError);
    }

    public string ProjectUserToken { get; private set; }
    public string DisplayName { get; private set; }
    public string ProjectFolder { get; private set; }
    public TransferAvailableModel UploadData { get; private set; }
    public TransferAvailableModel DownloadData { get; private set; }

    private bool _criticalError;
    public bool CriticalError
    {
        get => _criticalError;
        set
        {
            _criticalError = value;
            OnPropertyChanged(nameof(CriticalError));
        }
    }

    private bool _fullCheckRunning;
    public bool FullCheckRunning => _fullCheckRunning;

    public void SetCriticalErrorStatus(bool criticalError)
    {
        CriticalError = criticalError;
        UploadData.SetCriticalErrorStatus(criticalError);
        DownloadData.SetCriticalErrorStatus(criticalError);
    }

    public void SetFullCheckStatus(bool fullCheckRunning)
    {
        _fullCheckRunning = fullCheckRunning;
        OnPropertyChanged(nameof(FullCheckRunning));
    }

    public void SetUploadAmount(long amount) => UploadData.SetAmount(amount);

    public void SetDownloadAmount(long amount) => DownloadData.SetAmount(amount);

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
