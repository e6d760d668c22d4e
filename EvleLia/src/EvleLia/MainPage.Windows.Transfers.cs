/*
 * Drives the transfer side of the main page on Windows. A background thread polls the local
 * transfer status, notices when a transfer starts, switches project or ends, and posts every UI
 * change to the main thread. The running transfer is held in _runningTransfer, which is one row of
 * UploadDownloadAvailable. SetUploadDownloadItemStyles recomputes each button's enabled state and
 * style from that row. Upload and download clicks disable all buttons, check the folder, storage
 * and validation, then schedule a local transfer; the buttons stay disabled until the poll loop
 * sees the transfer end and restyles the rows. Logout, update prompts, installer download and the
 * uploads panel setup sit alongside.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Text.Json;
using System.Diagnostics;
using System.Web;
using GalmeFen.Authentication;
using GalmeFen.Helper;
using GalmeFen.Language;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.User;
using LorraLix.Exceptions;
using System.Net.Http;
using GalmeFen.Transfers;
using EvleLia.Controls;
using System.Net;
using System.Runtime.CompilerServices;
using EvleLia.PlatformsInterfaces;

namespace EvleLia;

public partial class MainPage : ContentPage
{
#region LogOut
    /// <summary>
    /// Logs the user out and rebuilds the page for the signed-out state. Returns false without
    /// changing anything when the logout service reports failure, and true otherwise.
    /// </summary>
    private async Task<bool> PerformLogOutAsync()
    {
        var logoutResult = await ServiceProvider.GetService<ILoginUser>().LogOutAsync();

        if (!logoutResult)
        {
            return false;
        }

        // Reloads the user details after logout so later checks, such as the first-upload notice
        // in SendTransferCompleteNotification, use the signed-out data.
        _userDetails = await ServiceProvider.GetService<IRetrieveUser>().RetrieveUserDataAsync();

        // Ownership belongs to the logged-in user, so every project drops its owner flag; this
        // also removes owner-only choices such as the storage purchase offer.
        foreach (var project in ProjectData)
        {
            project.Owner = false;
        }

        // Clearing both share-project fields makes the share page load again from scratch instead
        // of treating the previous user's project as already loaded.
        _shareProjectAlreadyLoaded = string.Empty;
        _shareProjectFolder = string.Empty;

        SetupTopBar();
        SetupSideBar();

        // If the share-project menu is the current page, it is reloaded at once so it shows the
        // signed-out state; any other page is left as it is.
        var menuButton = (Element?)_selectedMenuObject;

        if (menuButton != null)
        {
            if (menuButton.StyleId == "Menu_ShareProject")
            {
                await LoadMenuItemAsync(menuButton.StyleId);
            }
        }

        return true;
    }
    #endregion
#region Transfer Progress

    /// <summary>
    /// Resets the progress panel to its default text and starts the background poll thread. The
    /// loop exits at once unless _doProcess is already true when the thread starts.
    /// </summary>
    private void SetupTransferProgress()
    {
        try
        {
            SetTransferProgressDisplay(DefaultProgressDisplay);

            _transferProgressThread = new Thread(ProcessTransferProgress);
            _transferProgressThread.Start();
        }
        catch
        {
            throw;
        }
    }

    private void DisposeTransferProgress()
    {
        try
        {
            // Join blocks until ProcessTransferProgress returns, and that happens only after
            // _doProcess is set false, so that flag must be cleared before this call.
            _transferProgressThread?.Join();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Runs on the thread started by SetupTransferProgress. Each pass reads the local transfer
    /// status and compares it with _runningTransfer to detect a finished, new or switched transfer.
    /// All control updates go through MainThread because this is not the UI thread.
    /// </summary>
    private void ProcessTransferProgress()
    {
        try
        {
            var transferStatusGetter = ServiceProvider.GetService<ITransferStatusLocal>();

            while (_doProcess)
            {
                var transferStatus = transferStatusGetter.GetStatus();

                // An empty project token means no transfer is running, so a non-null
                // _runningTransfer at this point means the transfer it holds has just ended.
                if (transferStatus.ProjectUserToken == string.Empty)
                {
                    if (_runningTransfer != null)
                    {
                        // The end is classed by asking whether the project's last transfer was
                        // critical. A critical end leaves _runningTransfer set and never calls the
                        // reset, so the error styles persist.
                        if (ServiceProvider.GetService<IProjectCheckLastTransferCriticalLocal>().LastTransferCriticalData(_runningTransfer.ProjectUserToken).IsCritical)
                        {
                            var selectedProject = ProjectData.FirstOrDefault(item => item.ProjectUserToken == _runningTransfer.ProjectUserToken);
                            if (selectedProject != null)
                            {
                                selectedProject.LastTransferCriticalError = true;
                            }

                            // Both sides and the row itself are flagged so
                            // SetUploadDownloadItemStyles takes its error branch, which disables
                            // the row's buttons and gives them the error style.
                            _runningTransfer.UploadData.SetCriticalErrorStatus(true);
                            _runningTransfer.DownloadData.SetCriticalErrorStatus(true);
                            _runningTransfer.CriticalError = true;

                            MainThread.InvokeOnMainThreadAsync(SetAllUploadDownloadStyles);

                            MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                SetTransferProgressDisplay(DefaultProgressDisplay);
                            });
                        }
                        else
                        {
                            // On a normal end the completion notice is sent while _runningTransfer
                            // still describes the finished transfer, before the main-thread reset
                            // clears it.
                            SendTransferCompleteNotification();

                            MainThread.InvokeOnMainThreadAsync(() => ResetRunningTransferDisplayAsync(transferStatusGetter));
                        }
                    }
                }
                else if (transferStatus.ProjectUserToken != string.Empty)
                {
                    // Records whether this pass queued a setup, so the critical-flag sync below
                    // does not act on the old _runningTransfer that is about to be replaced.
                    var setupStarted = false;

                    // A setup is needed when nothing is tracked yet or the status names a
                    // different project. _settingUpTransfer is cleared in the finally of
                    // SetupRunningTransferAsync; it stops later polls from queuing a second setup
                    // while the first is still pending on the main thread.
                    if ((_runningTransfer == null) || (_runningTransfer.ProjectUserToken != transferStatus.ProjectUserToken))
                    {
                        if (!_settingUpTransfer)
                        {
                            _settingUpTransfer = true;
                            setupStarted = true;

                            // When the status switches straight from one project to another with
                            // no idle pass between, this sends the notice for the previous
                            // transfer; with nothing tracked it returns at once.
                            SendTransferCompleteNotification();

                            MainThread.InvokeOnMainThreadAsync(async () => 
                            {
                                await SetupRunningTransferAsync(transferStatus);
                            });
                        }
                    }

                    // While the same transfer keeps running, a change in its critical flag is
                    // copied onto the row and the styles are redrawn. The comparison avoids a
                    // redraw on every pass.
                    if (!setupStarted && _runningTransfer != null)
                    {
                        if (_runningTransfer.CriticalError != transferStatus.IsCriticalError)
                        {
                            _runningTransfer.SetCriticalErrorStatus(transferStatus.IsCriticalError);
                            MainThread.InvokeOnMainThreadAsync(SetAllUploadDownloadStyles);
                        }
                    }

                    // The progress panel is refreshed on every pass while a transfer runs.
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        SetTransferProgressDisplay(transferStatus);
                    });
                }

                // The pause is split into steps that each check _doProcess, so a stop request ends
                // the loop after one step rather than the whole pause. ProcessingSleepSteps is
                // both the step count and the milliseconds per step: a value of 10 gives ten
                // sleeps of 10 ms, about 100 ms.
                for (var idx = 0; idx < ProcessingSleepSteps; idx++)
                {
                    Thread.Sleep(ProcessingSleepSteps);

                    if (!_doProcess)
                    {
                        break;
                    }
                }
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// A transfer has started: the one that ran before it is finished as when no transfer follows,
    /// and the project's row becomes the running transfer, holding the amount in transfer on the
    /// side that moves.
    /// </summary>
    private async Task SetupRunningTransferAsync(GalmeFen.Models.TransferStatusModel transferStatus)
    {
        try
        {
            // Finishes any previous transfer first, restoring amounts, removing an emptied row and
            // clearing _runningTransfer, so the new transfer starts from a clean display.
            await ResetRunningTransferDisplayAsync(ServiceProvider.GetService<ITransferStatusLocal>());

            var runningProject = ProjectData.FirstOrDefault(item => item.ProjectUserToken == transferStatus.ProjectUserToken);
            // A project missing from ProjectData leaves _runningTransfer unset. Because the
            // finally still clears _settingUpTransfer, the next poll attempts the setup again.
            if (runningProject == null)
            {
                return;
            }

            // Reuses the project's existing row or adds a new one.
            var runningTransfer = AddUpdloadDownloadAvailable(runningProject);
            // Only the side being moved gets the amount in transfer; any SyncType other than
            // Upload is treated as a download.
            if (transferStatus.SyncType == TransferTypes.Upload)
            {
                runningTransfer.UploadData.SetTransferAmount(transferStatus.TransferAmount);
            }
            else
            {
                runningTransfer.DownloadData.SetTransferAmount(transferStatus.TransferAmount);
            }
            runningTransfer.SetCriticalErrorStatus(transferStatus.IsCriticalError);

            // The row becomes the running transfer only once its amount and critical flag are set.
            // Restyling then disables every row's buttons for as long as it runs.
            _runningTransfer = runningTransfer;
            SetAllUploadDownloadStyles();
        }
        finally
        {
            // Always cleared, even on an exception or an unknown project, so the poll loop can
            // start a later setup.
            _settingUpTransfer = false;
        }
    }

    /// <summary>
    /// Shows a completion notice for the transfer in _runningTransfer. Nothing is shown when there
    /// is no transfer or it ended in a critical error.
    /// </summary>
    private void SendTransferCompleteNotification()
    {
        if (_runningTransfer == null)
        {
            return;
        }

        if (_runningTransfer.CriticalError == true)
        {
            return;
        }

        // A non-zero upload amount in transfer marks the transfer as an upload. Anything else,
        // including both amounts being zero, is reported as a download.
        if (_runningTransfer.UploadData.TransferAmount > 0)
        {
            var sendEmailNotification = false;

            // The congratulation replaces the usual upload notice only when the user's first
            // upload is not yet recorded and the user owns the project. The flag is then set on
            // the in-memory user details, so later uploads get the usual notice while those
            // details are kept.
            if (!_userDetails.FirstUploadComplete)
            {
                var projectData = ProjectData.FirstOrDefault(item => item.ProjectUserToken == _runningTransfer.ProjectUserToken);

                if (projectData != null)
                {
                    if (projectData.Owner == true)
                    {
                        sendEmailNotification = true;
                    }
                }
            }

            if (sendEmailNotification)
            {
                ServiceProvider.GetService<INotificationService>()?.ShowNotification("Pelmerex", "Congratulations on your first upload.");

                _userDetails.FirstUploadComplete = true;
            }
            else
            {
                ServiceProvider.GetService<INotificationService>()?.ShowNotification("Pelmerex", $"Upload for {_runningTransfer.DisplayName} completed.");
            }
        }
        else 
        { 
            ServiceProvider.GetService<INotificationService>()?.ShowNotification("Pelmerex", $"Download for {_runningTransfer.DisplayName} completed.");
        }
    }

    /// <summary>
    /// Returns the page to its idle state after a transfer ends. It restores pending amounts after
    /// a storage error, clears the in-transfer amounts, drops rows with nothing left, opens the
    /// folder of a finished download and clears _runningTransfer. Critical transfers are left
    /// untouched so their error styling stays.
    /// </summary>
    private async Task ResetRunningTransferDisplayAsync(ITransferStatusLocal transferStatusGetter)
    {
        if (_runningTransfer == null)
        {
            return;
        }

        if (_runningTransfer.CriticalError == true)
        {
            return;
        }

        var errorStatus = transferStatusGetter.GetErrorStatus();
        // An error status equal to the storage code marks a transfer stopped on a local-storage
        // error. That case skips opening the folder and ends with the LocalStorage alert below.
        var storageErrorDisplayed = (errorStatus == "DOWN_STORAGE");

        // The completed side is read before the transfer amounts are zeroed below: a non-zero
        // download amount means a download, otherwise an upload.
        var completedType = TransferTypes.Upload;
        if (_runningTransfer.DownloadData.TransferAmount != 0)
        {
            completedType = TransferTypes.Download;
        }

        // On a storage error the amount that was in transfer is written back as the pending
        // amount, so the row stays listed and can be started again. For an upload of 5, the upload
        // Amount becomes 5 and survives the zeroing below.
        if (storageErrorDisplayed)
        {
            if (_runningTransfer.UploadData.TransferAmount != 0)
            {
                _runningTransfer.UploadData.SetAmount(_runningTransfer.UploadData.TransferAmount);
            }

            if (_runningTransfer.DownloadData.TransferAmount != 0)
            {
                _runningTransfer.DownloadData.SetAmount(_runningTransfer.DownloadData.TransferAmount);
            }            
        }

        SetTransferProgressDisplay(DefaultProgressDisplay);

        // Zeroing the in-transfer amounts lets SetUploadDownloadItemStyles treat the row as idle.
        if (_runningTransfer.UploadData.TransferAmount != 0)
        {
            _runningTransfer.UploadData.SetTransferAmount(0);
        }
        if (_runningTransfer.DownloadData.TransferAmount != 0)
        {
            _runningTransfer.DownloadData.SetTransferAmount(0);
        }

        // A row with nothing left to upload or download is removed. A normally finished transfer
        // whose pending amounts are both 0 disappears, while one restored after a storage error
        // stays.
        if (_runningTransfer.UploadData.Amount == 0 && _runningTransfer.DownloadData.Amount == 0)
        {
            UploadDownloadAvailable.Remove(_runningTransfer);
        }

        if (!storageErrorDisplayed)
        {
            // Open download folder if no error, and it's a download
            if (completedType == TransferTypes.Download)
            {
                if (Directory.Exists(_runningTransfer.ProjectFolder))
                {
                    ServiceProvider.GetService<IFolderOpener>()?.Open(_runningTransfer.ProjectFolder);
                }
            }
        }

        // Cleared before restyling so SetUploadDownloadItemStyles takes its idle branch and
        // re-enables the buttons that the click handlers left disabled.
        _runningTransfer = null;

        SetAllUploadDownloadStyles();

        // The alert comes last because awaiting it waits for the user; the display reset and
        // restyling above are already done by then.
        if (storageErrorDisplayed)
        {
            if (completedType == TransferTypes.Upload)
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText("Main_SyncUp_LocalStorage"), "OK");
            }
            else
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText("Main_SyncDown_LocalStorage"), "OK");
            }
        }
    }

    /// <summary>
    /// Fills the progress panel from a status. With DefaultProgressDisplay or no running transfer,
    /// the dash and size are hidden; otherwise the size shown is the running row's upload or
    /// download size, chosen by SyncType.
    /// </summary>
    private void SetTransferProgressDisplay(GalmeFen.Models.TransferStatusModel transferStatus)
    {
        ProgressProjectName.Text = transferStatus.ProjectName;

        if (transferStatus.ProjectUserToken == string.Empty || _runningTransfer == null)
        {
            ProgressProjectNameDash.IsVisible = false;
            ProgressProjectSize.Text = string.Empty;
        }
        else
        {
            ProgressProjectNameDash.IsVisible = true;

            if (transferStatus.SyncType == TransferTypes.Upload)
            {
                ProgressProjectSize.Text = string.Format($"{_runningTransfer.UploadData.SizeDisplay}");
            }
            else
            {
                ProgressProjectSize.Text = string.Format($"{_runningTransfer.DownloadData.SizeDisplay}");
            }
        }

        // A MaxValue of 0 means no measurable progress, so the percentage is hidden and no
        // division happens. Otherwise the value is floored: 37 of 120 gives 30.83, shown as 30%
        // Completed.
        if (transferStatus.MainProgress.MaxValue > 0)
        {
            var percentCompleted = (int)Math.Floor((double)transferStatus.MainProgress.CurrentValue / (double)transferStatus.MainProgress.MaxValue * 100);

            ProgressProjectMainCompleted.IsVisible = true;
            ProgressProjectMainCompleted.Text = $"{percentCompleted}% Completed";
        }
        else
        {
            ProgressProjectMainCompleted.IsVisible = false;
        }

        ProgressProjectMainStatus.Text = $"Progress - {transferStatus.MainProgress.Description}";
        ProgressProjectTaskStatus.Text = transferStatus.TaskProgress.Description;

        // Each bar animates to CurrentValue/MaxValue over 10 ms; with a MaxValue of 0 it goes to 0
        // over 1 ms instead of dividing by zero.
        if (transferStatus.MainProgress.MaxValue > 0)
        {
            ProgressProjectBarMain.ProgressTo((double)transferStatus.MainProgress.CurrentValue / (double)transferStatus.MainProgress.MaxValue, 10, Easing.Linear);
        }
        else
        {
            ProgressProjectBarMain.ProgressTo(0, 1, Easing.Linear);
        }

        if (transferStatus.TaskProgress.MaxValue > 0)
        {
            ProgressProjectBarTask.ProgressTo((double)transferStatus.TaskProgress.CurrentValue / (double)transferStatus.TaskProgress.MaxValue, 10, Easing.Linear);
        }
        else
        {
            ProgressProjectBarTask.ProgressTo(0, 1, Easing.Linear);
        }
    }
#endregion 
#region Update Checker

    /// <summary>
    /// Asks whether to update. Yes runs the update with the given version token; No re-enables the
    /// transfer buttons that the click handler disabled.
    /// </summary>
    private async Task AskUserForUpdateAsync(string title, string message, string versionToken)
    {
        if (await DisplayAlert(title, message, "Yes", "No"))
        {
            await PerformPelmerexUpdate(versionToken);
        }
        else
        {
            ToggleAllUploadDownloadButtons(true);
        }
    }

    private async Task DownloadInstallerAsync(string versionToken, string installerFolder, string sourceType, string outputFileType)
    {
        // The download base is the status web-service endpoint with its service path removed,
        // followed by the updates folder (its space URL-encoded) and the version token.
        var downloadURL = string.Format("{0}Pelmerex%20Updates/{1}", _settings.StatusWebserviceConnection.EndPoint.Replace("PelmerexStatus/PelmerexStatus.asmx", ""), versionToken);

        using (var client = new HttpClient())
        {
            // The file URL adds sourceType as a folder and a file name whose extension is
            // outputFileType. The body is written into installerFolder under the same name, and
            // FileMode.Create overwrites any earlier download.
            var url2 = string.Format("{0}/{1}/Pelmerex{2}", downloadURL, sourceType, outputFileType);
            var response = await client.GetAsync(url2);

            using (var outputStream = new FileStream(System.IO.Path.Combine(installerFolder, $"Pelmerex{outputFileType}"), FileMode.Create))
            {
                await response.Content.CopyToAsync(outputStream);
            }
        }
    }

    private void ProcessInstaller(string installerFolder)
    {
        // Opens the .msix package through the shell, which hands it to the program registered for
        // that file type; the file must already be in installerFolder.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(installerFolder, "Pelmerex.msix"))
        {
            UseShellExecute = true,
        });
    }

#endregion
#region Uploads And Downloads

    /// <summary>
    /// Replaces the current menu content with the uploads and downloads panel and its localized
    /// description.
    /// </summary>
    private void SetupUploadsAndDownloads()
    {
        try
        {
            ClearMenuContent();

            UploadsAndDownloads_Description.Text = _uiLanguage.GetDisplayText("UploadsAndDownloads_Description");

            Content_UploadsAndDownloads.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns the project's row, adding one only when no row has its token, so this method never
    /// creates a second row for a token. The style is queued on the dispatcher and not awaited, so
    /// it is applied after this method returns.
    /// </summary>
    private Models.UploadDownloadModel AddUpdloadDownloadAvailable(ProjectModel data)
    {
        try
        {
            var newModel = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == data.ProjectUserToken);

            if (newModel == null)
            {
                newModel = new Models.UploadDownloadModel(data);
                UploadDownloadAvailable.Add(newModel);
            }

            Dispatcher.DispatchAsync(() => { SetUploadDownloadItemStyles(newModel); });

            return newModel;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Opens the project's upload and download summary. The button is disabled during the lookup to
    /// ignore repeated clicks, and re-enabled on every path after the sender check, including after
    /// an error alert.
    /// </summary>
    private async void OnUpDownSummaryButtonClickedAsync(object sender, EventArgs e)
    {
        var manageButton = sender as ZPProjectImageButton;

        if (manageButton == null)
        {
            return;
        }

        try
        {
            // Stop mutiple clicks
            manageButton.IsEnabled = false;

            var manageProject = ProjectData.Where(project => project.ProjectUserToken == manageButton.ProjectUserToken).FirstOrDefault();

            if (manageProject != null)
            {
                SetupUploadsAndDownloadsSummaryAsync(manageProject);
            }

            manageButton.IsEnabled = true;
        }
        catch (Exception exp)
        {
            await DisplayAlert("TODO: ERROR OnManageProjectButtonClicked", exp.Message + Environment.NewLine + exp.StackTrace, "OK");
        }

        manageButton.IsEnabled = true;
    }

    /// <summary>
    /// Starts an upload after a chain of checks: the project is found, its folder exists, storage
    /// is enough and the request is validated. All buttons are disabled first. Every failing path
    /// re-enables them, while a scheduled upload leaves them disabled until the poll loop sees it
    /// end and restyles the rows.
    /// </summary>
    private async void OnUploadButtonClickedAsync(object sender, EventArgs e)
    {
        try
        {
            var uploadButton = sender as ZPProjectButton;

            if (uploadButton == null)
            {
                return;
            }

            ToggleAllUploadDownloadButtons(false);

            var uploadProject = ProjectData.Where(project => project.ProjectUserToken == uploadButton.ProjectUserToken).FirstOrDefault();

            if (uploadProject == null)
            {
                ToggleAllUploadDownloadButtons(true);

                return;
            }

            if (!Directory.Exists(uploadProject.ProjectFolder))
            {
                ToggleAllUploadDownloadButtons(true);

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), string.Format(_uiLanguage.GetDisplayText("Main_SyncUp_NoFolder"), uploadProject.ProjectFolder), "OK");

                return;
            }

            // The storage check takes the project, the share-user count and the settings. When it
            // fails, an owner may buy more space and anyone else is only told the deficit.
            var storageModel = await ServiceProvider.GetService<IProjectStorageCheck>().CheckStorageAsync(uploadProject, ShareUsers.Count, _settings);

            if (!storageModel.Passed)
            {
                if (storageModel.IsOwner)
                {
                    if (await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Label_Main"), storageModel.StorageDeficit), "Purchase", "Cancel"))
                    {
                        // Buying space first gets an auto-login token for billing. The failure
                        // marker, or a token that is not a GUID, stops with an error; otherwise
                        // the browser opens a page on the account site carrying that token, the
                        // user's login token and the device token.
                        var loginToken = await ServiceProvider.GetService<IAuthenticateAutoLogin>().AuthenticateAsync(_userDetails, "mybilling", _settings);

                        if (loginToken == "LOGINFAIL")
                        {
                            await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Purchase_LoginError"), "OK");

                            ToggleAllUploadDownloadButtons(true);

                            return;
                        }

                        Guid gTemp;

                        if (!Guid.TryParse(loginToken, out gTemp))
                        {
                            await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Purchase_Error"), "OK");

                            ToggleAllUploadDownloadButtons(true);

                            return;
                        }

                        var webpageURL = new Uri("https://" + _settings.WebsiteAccountURL + "/appsso?commandtoken=" + loginToken + "&logintoken=" + _userDetails.LoginToken + "&devicetoken=" + _settings.DeviceToken);

                        await Browser.Default.OpenAsync(webpageURL, BrowserLaunchMode.SystemPreferred);

                        ToggleAllUploadDownloadButtons(true);
                    }
                    else
                    {
                        ToggleAllUploadDownloadButtons(true);
                    }
                }
                else
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Upload_NotOwner"), storageModel.StorageDeficit), "OK");

                    ToggleAllUploadDownloadButtons(true);
                }

                // Every failed storage check ends here without validating or scheduling.
                return;
            }

            // The message is empty unless the project opts out of emails, in which case it holds
            // the marker from GetTransferMessage.
            var emailMessage = GetTransferMessage(uploadButton.ProjectUserToken);

            // Only a Pass result schedules the transfer, sized by the storage check's required
            // amount. Other results show their message and re-enable the buttons.
            var validateResult = await ServiceProvider.GetService<IValidateTransferRequest>().ValidateAsync(uploadProject.ProjectUserToken, TransferTypes.Upload, _settings, storageModel);
            if (validateResult == ValidateTransferRequestResult.Pass)
            {
                await ServiceProvider.GetService<IScheduleTransferLocal>().CreateAsync(uploadProject.ProjectUserToken, TransferTypes.Upload, storageModel.StorageRequired, emailMessage, false);
            }
            else
            { 
                ProcessValidateTransferResultFails(validateResult, _uiLanguage.GetDisplayText("Main_SyncUp_Title"));

                ToggleAllUploadDownloadButtons(true);
            }
        }
        catch (PelmerexOutOfDateException)
        {
            // An out-of-date client is told so and offered the update found by the checker; the
            // buttons are re-enabled afterwards whatever the user chose.
            var updateResult = await ServiceProvider.GetService<IUpdateChecker>().CheckForUpdateAsync(_settings);

            await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText("Main_SyncUp_ERROR_PELMEREXOUTOFDATE"), updateResult.TargetUpdateToken!);

            ToggleAllUploadDownloadButtons(true);
        }
        catch (Exception exp)
        {
            // A logging failure is swallowed so the error alert is still shown and the buttons
            // re-enabled.
            try { _logger?.Log("Error OnUploadButtonClickedAsync. " + exp.Message); } catch { }

            await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText(exp, ExceptionType.Api, "Main_SyncUp"), "OK");

            ToggleAllUploadDownloadButtons(true);
        }
    }

    /// <summary>
    /// Starts a download for a project that already has a row in UploadDownloadAvailable. Unlike
    /// uploads there is no storage check, and the amount scheduled is the row's pending download
    /// amount. Button handling matches OnUploadButtonClickedAsync.
    /// </summary>
    private async void OnDownloadButtonClickedAsync(object sender, EventArgs e)
    {
        try
        {
            var downloadButton = sender as ZPProjectButton;

            if (downloadButton == null)
            {
                return;
            }

            ToggleAllUploadDownloadButtons(false);

            var downloadData = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == downloadButton.ProjectUserToken);

            if (downloadData == null)
            {
                ToggleAllUploadDownloadButtons(true);

                return;
            }

            if (!Directory.Exists(downloadData.ProjectFolder))
            {
                ToggleAllUploadDownloadButtons(true);

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), string.Format(_uiLanguage.GetDisplayText("Main_SyncDown_NoFolder"), downloadData.ProjectFolder), "OK");

                return;
            }

            var emailMessage = GetTransferMessage(downloadButton.ProjectUserToken);

            // Validation takes a storage model, so a new one is built from a fresh GUID and true.
            var validateResult = await ServiceProvider.GetService<IValidateTransferRequest>().ValidateAsync(downloadButton.ProjectUserToken, TransferTypes.Download, _settings, new StorageModel(Guid.NewGuid(), true));
            if (validateResult == ValidateTransferRequestResult.Pass)
            {
                await ServiceProvider.GetService<IScheduleTransferLocal>().CreateAsync(downloadButton.ProjectUserToken, TransferTypes.Download, downloadData.DownloadData.Amount, emailMessage, false);
            }
            else
            {
                ProcessValidateTransferResultFails(validateResult, _uiLanguage.GetDisplayText("Main_SyncDown_Title"));

                ToggleAllUploadDownloadButtons(true);
            }
        }
        catch (PelmerexOutOfDateException)
        {
            var updateResult = await ServiceProvider.GetService<IUpdateChecker>().CheckForUpdateAsync(_settings);

            await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText("Main_SyncDown_ERROR_PELMEREXOUTOFDATE"), updateResult.TargetUpdateToken!);

            ToggleAllUploadDownloadButtons(true);
        }
        catch (Exception exp)
        {
            try { _logger?.Log("Error OnDownloadButtonClickedAsync. " + exp.Message); } catch { }

            await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText(exp, ExceptionType.Api, "Main_SyncDown"), "OK");

            ToggleAllUploadDownloadButtons(true);
        }
    }

    /// <summary>
    /// Shows a localized message for a failed validation; results not listed, Pass among them,
    /// leave the message empty. Because this is async void, callers carry on at once and re-enable
    /// the buttons before the alert is closed.
    /// </summary>
    private async void ProcessValidateTransferResultFails(ValidateTransferRequestResult failResult, string title)
    {
        var error = "";

        switch (failResult)
        {
            case ValidateTransferRequestResult.FailGeneric:
                error = _uiLanguage.GetDisplayText("Main_Sync_SQLError");
                break;
            case ValidateTransferRequestResult.FailStorage:
                error = _uiLanguage.GetDisplayText("Main_SyncUp_FileSize");
                break;
            case ValidateTransferRequestResult.FailUploadBlocked:
                error = _uiLanguage.GetDisplayText("Main_SyncUp_Denied");
                break;
            case ValidateTransferRequestResult.FailDownloadBlocked:
                error = _uiLanguage.GetDisplayText("Main_SyncDown_Denied");
                break;
            case ValidateTransferRequestResult.FailReleaseInProgress:
                error = _uiLanguage.GetDisplayText("Main_Sync_ReleaseInProgress");
                break;
            case ValidateTransferRequestResult.FailDownloadRequired:
                error = _uiLanguage.GetDisplayText("Main_SyncDown_DownRequired");
                break;
            case ValidateTransferRequestResult.FailTeamLeader:
                error = _uiLanguage.GetDisplayText("Main_Sync_TeamLeader");
                break;
            case ValidateTransferRequestResult.FailProjectNotExists:
                error = _uiLanguage.GetDisplayText("Main_Sync_ProjectUnavailable");
                break;
        }

        await DisplayAlert(title, error, "OK");
    }

    /// <summary>
    /// Returns the email message passed to the scheduler. It is empty by default or for an unknown
    /// project, and a fixed marker when the project's SendEmails is off.
    /// </summary>
    private string GetTransferMessage(string projectUserToken)
    {
        try
        {
            var returnValue = string.Empty;

            var projectItem = ProjectData.FirstOrDefault(item => item.ProjectUserToken == projectUserToken);

            if (projectItem == null)
            {
                return returnValue;
            }

            if (!projectItem.SendEmails)
            {
                returnValue = "#~#ZP_NOEMAILS#~#";
            }

            return returnValue;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Recomputes every row's style; it runs after each change to _runningTransfer or to a critical
    /// flag.
    /// </summary>
    private void SetAllUploadDownloadStyles()
    {
        foreach (var upDownItem in UploadDownloadAvailable)
        {
            SetUploadDownloadItemStyles(upDownItem);
        }
    }

    /// <summary>
    /// Sets a row's button state from three cases in priority order: the row's own critical error,
    /// another non-critical transfer running, or idle. Styles come only from the page's Resources,
    /// so a missing key or a non-Style value leaves the button style null.
    /// </summary>
    private void SetUploadDownloadItemStyles(Models.UploadDownloadModel upDownItem)
    {
        try
        {
            if (upDownItem.CriticalError)
            {
                Style? buttonStyle = null;

                if (Resources.TryGetValue("ZPArrowButtonError", out var loadedStyle))
                {
                    if (loadedStyle is Style style)
                    {
                        buttonStyle = style;
                    }
                }

                upDownItem.UploadData.Enabled = false;
                upDownItem.DownloadData.Enabled = false;

                upDownItem.UploadData.ButtonStyle = buttonStyle;
                upDownItem.DownloadData.ButtonStyle = buttonStyle;
            }
            else if (_runningTransfer != null && !_runningTransfer.CriticalError)
            { 
                // While a transfer runs, every row is disabled. The running row's side with a
                // non-zero transfer amount gets the in-progress style and every other side gets
                // the another-in-progress style. For example, while project A uploads, only A's
                // upload arrow shows as in progress.
                upDownItem.UploadData.Enabled = false;
                upDownItem.DownloadData.Enabled = false;

                Style? inProgressStyle = null;
                Style? inUnselectStyle = null;

                if (Resources.TryGetValue("ZPArrowButtonInProgress", out var loadedStyle))
                {
                    if (loadedStyle is Style style)
                    {
                        inProgressStyle = style;
                    }
                }
                if (Resources.TryGetValue("ZPArrowButtonAnotherInProgress", out var loadedUnselectStyle))
                {
                    if (loadedUnselectStyle is Style style)
                    {
                        inUnselectStyle = style;
                    }
                }

                if (_runningTransfer.ProjectUserToken == upDownItem.ProjectUserToken)
                {
                    if (_runningTransfer.UploadData.TransferAmount == 0)
                    {
                        upDownItem.UploadData.ButtonStyle = inUnselectStyle;
                    }
                    else
                    {
                        upDownItem.UploadData.ButtonStyle = inProgressStyle;
                    }

                    if (_runningTransfer.DownloadData.TransferAmount == 0)
                    {
                        upDownItem.DownloadData.ButtonStyle = inUnselectStyle;
                    }
                    else
                    {
                        upDownItem.DownloadData.ButtonStyle = inProgressStyle;
                    }
                }
                else
                {
                    upDownItem.UploadData.ButtonStyle = inUnselectStyle;
                    upDownItem.DownloadData.ButtonStyle = inUnselectStyle;
                }
            }
            else
            {
                Style? unselectEnabledStyle = null;
                Style? unselectDisabledStyle = null;

                if (Resources.TryGetValue("ZPArrowButtonUnselected", out var loadedStyle))
                {
                    if (loadedStyle is Style style)
                    {
                        unselectEnabledStyle = style;
                    }
                }
                if (Resources.TryGetValue("ZPArrowButtonDisabled", out var loadedDisabledStyle))
                {
                    if (loadedDisabledStyle is Style style)
                    {
                        unselectDisabledStyle = style;
                    }
                }

                // Idle rows are enabled unless a full check is running on them, which disables
                // both sides and gives them the disabled style.
                if (upDownItem.FullCheckRunning)
                {
                    upDownItem.UploadData.Enabled = false;
                    upDownItem.DownloadData.Enabled = false;

                    upDownItem.UploadData.ButtonStyle = unselectDisabledStyle;
                    upDownItem.DownloadData.ButtonStyle = unselectDisabledStyle;
                }
                else
                {
                    upDownItem.UploadData.Enabled = true;
                    upDownItem.DownloadData.Enabled = true;

                    upDownItem.UploadData.ButtonStyle = unselectEnabledStyle;
                    upDownItem.DownloadData.ButtonStyle = unselectEnabledStyle;
                }
            }
        }
            catch (Exception exp)
        {
            // Exceptions are logged and swallowed, so one failing row does not stop
            // SetAllUploadDownloadStyles from styling the rest.
            try { _logger?.Log("Error processing SetUploadDownloadItemStyles. " + exp.Message); } catch { }
        }
    }

    /// <summary>
    /// Sets the enabled state of both sides of every row without touching styles; the next restyle
    /// overrides it.
    /// </summary>
    private void ToggleAllUploadDownloadButtons(bool status)
    {
        try
        {
            foreach (var upDown in UploadDownloadAvailable)
            {
                upDown.UploadData.Enabled = status;
                upDown.DownloadData.Enabled = status;
            }
        }
        catch
        {
            throw;
        }
    }
#endregion
}
