/*
 * Builds the upload and download summary view, reacts to custom protocol links (full registration,
 * share folder, open folder) and runs four polling loops that drain event queues and apply their
 * changes to ProjectData, UploadDownloadAvailable and _userDetails. The summary setup gets item
 * lists from services resolved through ServiceProvider, turns them into TransferItemModel rows and
 * switches panel visibility. SetupProtocolListener and DisposeProtocolListener attach and detach
 * ProcessProtocolEvent on the static MauiProgram.ProtocolEvent, so they must be called in pairs.
 * Each loop runs while _doProcess is true, blocks with Thread.Sleep and posts UI work to the main
 * thread, so it has to run off the UI thread; clearing _doProcess stops every loop within one
 * short sleep slice.
 */
using Microsoft.Maui.ApplicationModel;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using EvleLia.Controls;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using GalmeFen.Helper;
using GalmeFen.Language;
using GalmeFen.Models;
using GalmeFen.Projects;
using GalmeFen.Transfers;
using ZenvoLix.Transfer.Models;
using LorraLix.Logging;
using GalroRel.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Fills the summary page for one project. The inner try turns any failure in retrieval,
        /// formatting or tab selection into an error state with both tabs disabled, but the summary
        /// page is still shown afterwards. The outer catch only rethrows, and because the method is
        /// async void, anything that escapes goes to the synchronization context rather than to a
        /// caller.
        /// </summary>
        private async void SetupUploadsAndDownloadsSummaryAsync(ProjectModel upDownSummaryProject)
        {
            try
            {
                this._upDownSummaryProject = upDownSummaryProject;
                this.UpDownSummaryProject.Text = "Upload & Download Summary - " + this._upDownSummaryProject.DisplayName;
                // Resets the error state a previous failed load may have left, because the inner
                // catch disables both tabs and shows the error label.
                this.UpDownSummaryError.IsVisible = false;
                this.TabUpload.IsEnabled = true;
                this.TabDownload.IsEnabled = true;

                // Clears the rows from any earlier project so that opening the summary again does
                // not append to the old list.
                this.UploadItems.Clear();
                this.DownloadItems.Clear();
                // Both content panels stay hidden until a tab is selected at the end of the inner
                // try.
                this.UpSummaryContent.IsVisible = false;
                this.DownSummaryContent.IsVisible = false;

                try
                {
                    // The upload service is queried only when the project reports pending uploads;
                    // otherwise the no-items placeholder is shown and no service call is made.
                    if (upDownSummaryProject.UploadAmount > 0)
                    {
                        // GetService<T> returns null for an unregistered service, and calling
                        // RetrieveAsync on it would throw, which the inner catch turns into the
                        // error state.
                        IEnumerable<ProjectTransferItemModel> uploadItems = await this.ServiceProvider.GetService<IProjectUploadItemsRetrieve>().RetrieveAsync(upDownSummaryProject);

                        foreach (ProjectTransferItemModel uploadItem in uploadItems)
                        {
                            string? tooltip = null;
                            // Only paths longer than 40 characters get a tooltip holding the full
                            // path; a path of exactly 40 characters gets none because the test is
                            // strictly greater.
                            if (uploadItem.RelativePath.Length > 40)
                            {
                                tooltip = uploadItem.RelativePath;
                            }
                                
                            string size = "N/A";
                            // Items whose status is exactly "Deleted" keep the text N/A instead of
                            // a formatted byte size; the comparison is case-sensitive.
                            if (uploadItem.Status != "Deleted")
                            {
                                size = EvleLia.Helper.SizeFormatter.FormatByteAmount(uploadItem.Size);
                            }

                            // Convert.ToDateTime then ToLocalTime shifts the stored time to the
                            // machine's zone; a value whose Kind is Unspecified is treated as UTC
                            // by ToLocalTime. The row shows it day first with a 24-hour clock.
                            DateTime localModDate = Convert.ToDateTime(uploadItem.ModifiedDate).ToLocalTime();

                            this.UploadItems.Add(new TransferItemModel(uploadItem.ItemType, uploadItem.RelativePath, tooltip, uploadItem.Status, size, localModDate.ToString("dd/MM/yyyy HH:mm:ss")));
                        }

                        this.UploadItemsCollection.IsVisible = true;
                        this.UploadNoItems.IsVisible = false;
                    }
                    else
                    {
                        this.UploadItemsCollection.IsVisible = false;
                        this.UploadNoItems.IsVisible = true;
                    }

                    if (upDownSummaryProject.DownloadAmount > 0)
                    {
                        // The external retrieval is awaited to completion before the local read.
                        // Its return value is discarded, so the download rows come only from the
                        // local retrieval that follows.
                        await this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveExternal>().RetrieveAsync(upDownSummaryProject, this._settings);

                        IEnumerable<ProjectTransferItemModel> downloadItems = await this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveLocal>().RetrieveAsync(upDownSummaryProject);

                        foreach (ProjectTransferItemModel downloadItem in downloadItems)
                        {
                            string? tooltip = null;
                            // Same 40-character tooltip rule as the upload rows.
                            if (downloadItem.RelativePath.Length > 40)
                            {
                                tooltip = downloadItem.RelativePath;
                            }

                            string size = "N/A";
                            // Same Deleted rule as the upload rows: the size is formatted only for
                            // items with any other status.
                            if (downloadItem.Status != "Deleted")
                            {
                                size = EvleLia.Helper.SizeFormatter.FormatByteAmount(downloadItem.Size);
                            }

                            DateTime localModDate = Convert.ToDateTime(downloadItem.ModifiedDate).ToLocalTime();

                            this.DownloadItems.Add(new TransferItemModel(downloadItem.ItemType, downloadItem.RelativePath, tooltip, downloadItem.Status, size, localModDate.ToString("dd/MM/yyyy HH:mm:ss")));
                        }

                        this.DownloadItemsCollection.IsVisible = true;
                        this.DownloadNoItems.IsVisible = false;
                    }
                    else
                    {
                        this.DownloadItemsCollection.IsVisible = false;
                        this.DownloadNoItems.IsVisible = true;
                    }

                    // Picks the starting tab. Upload is chosen when there are pending uploads; in
                    // every other case Download is chosen, even when it has no items, so the page
                    // never opens with no tab selected.
                    if (upDownSummaryProject.UploadAmount > 0)
                    {
                        this.ProcessTabClicked(this.TabUpload);
                    }
                    else
                    {
                        this.ProcessTabClicked(this.TabDownload);
                    }
                }
                catch
                {
                    // Reached by any exception from the services, the date conversion or tab
                    // processing; the rows added before the failure stay in the collections but
                    // are hidden.
                    this.UpDownSummaryError.IsVisible = true;
                    this.UpSummaryContent.IsVisible = false;
                    this.DownSummaryContent.IsVisible = false;
                    this.TabUpload.IsEnabled = false;
                    this.TabDownload.IsEnabled = false;
                }

                // Runs on both the success and error paths, so the summary page replaces the
                // current menu content either way.
                this.ClearMenuContent();
                this.Content_UpDownSummary.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the uploads and downloads list from the back button. The button is disabled
        /// during the reload so repeated clicks are ignored, and it is re-enabled afterwards; if
        /// the reload throws, the button stays disabled and an alert shows the message and stack
        /// trace.
        /// </summary>
        private async void OnBackToUpDownButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                Button? which = sender as Button;
                // Ignores the event when it is raised by anything that is not a Button.
                if (which == null)
                {
                    return;
                }

                which.IsEnabled = false;

                // Looks the style up in the page's own Resources; when the key is missing or the
                // value is not a Style, the button keeps its current style.
                if (this.Resources.TryGetValue("ZPBackButtonUnselected", out object? styleObject))
                {
                    Style styleObj = styleObject as Style;
                    if (styleObj != null)
                    {
                        which.Style = styleObj;
                    }
                }

                this.SetupUploadsAndDownloads();
                which.IsEnabled = true;
            }
            catch (Exception x)
            {
                await DisplayAlert("TODO: ERROR OnBackToUpDownButtonClickedAsync", x.Message + Environment.NewLine + x.StackTrace, "OK");
            }
        }

        /// <summary>
        /// Win32 call used to bring the native application window to the front when a registration
        /// link arrives.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Handles a full registration link. It raises the window, asks the user for a folder until
        /// a usable one is chosen or the picker is cancelled, registers with the access token, adds
        /// the project to ProjectData, schedules a download transfer and then updates the menu on
        /// the main thread. An exception whose message is exactly "INVALID" shows the invalid
        /// registration alert; any other one is only logged, and a failure while logging is
        /// swallowed.
        /// </summary>
        private async Task ProcessProtocolFullRegistrationAsync(string accessToken)
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Takes the first window of the current application and its native WinUI
                    // window; if there is no application or the cast fails, the lambda returns and
                    // the rest of the registration still runs.
                    Microsoft.UI.Xaml.Window? window = Microsoft.Maui.Controls.Application.Current?.Windows[0].Handler.PlatformView as Microsoft.UI.Xaml.Window;
                    if (window == null)
                    {
                        return;
                    }

                    IntPtr hWnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    // The result is discarded; the window may stay in the background and
                    // registration continues regardless.
                    _ = SetForegroundWindow(hWnd);
                });

                IFolderPicker folderPicker = this.ServiceProvider.GetService<IFolderPicker>();
                IProjectCheckFolderInUseLocal checkFolderInUseLocal = this.ServiceProvider.GetService<IProjectCheckFolderInUseLocal>();

                string folderPath = String.Empty;
                // Repeats the picker until a folder passes both checks. A null or empty path means
                // the picker was cancelled and the method returns with nothing registered; a
                // folder already in use or one with a path segment ending in a space shows an
                // alert and opens the picker again.
                while (true)
                {
                    folderPath = await folderPicker.PickFolderAsync();
                    if (String.IsNullOrEmpty(folderPath))
                    {
                        return;
                    }

                    if (checkFolderInUseLocal.FolderInUse(folderPath))
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await DisplayAlert(this._uiLanguage.GetDisplayText("Attach_Attach_Title"), this._uiLanguage.GetDisplayText("Main_FolderSet_InUse"), "OK");
                        });
                    }
                    else
                    {
                        if (this.CheckFolderSpaces(folderPath))
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await DisplayAlert(this._uiLanguage.GetDisplayText("Attach_Attach_Title"), this._uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"), "OK");
                            });
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                
                // Registration fails softly when no project comes back or it has no
                // ProjectUserToken, giving the same invalid alert as the "INVALID" exception and
                // stopping before anything is added or scheduled.
                ProjectModel currentProject = await this.ServiceProvider.GetService<IProjectCreate>().RegisterUserAsync(accessToken, folderPath, this._settings);
                if (currentProject == null || String.IsNullOrEmpty(currentProject.ProjectUserToken))
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await DisplayAlert(this._uiLanguage.GetDisplayText("Main_Register_Title"), this._uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                    });
                    return;
                }

                this.ProjectData.Add(currentProject);

                // Schedules a download transfer for the new project with its DownloadAmount and
                // the current text of ShareProjectMessage.
                await this.ServiceProvider.GetService<IScheduleTransferLocal>().CreateAsync(currentProject.ProjectUserToken, TransferTypes.Download, currentProject.DownloadAmount, this.ShareProjectMessage.Text, false);

                // The upload and download entry and the menu load touch the UI, so they run
                // together on the main thread after the project is stored and the transfer
                // scheduled.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    this.AddUpdloadDownloadAvailable(currentProject);
                    await this.LoadMenuItemAsync("Menu_UploadsAndDownloads");
                });
            }
            catch (Exception ex)
            {
                // Matches the exact exception message, so any other wording falls through to
                // logging without an alert.
                if (ex.Message == "INVALID")
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await DisplayAlert(this._uiLanguage.GetDisplayText("Main_Register_Title"), this._uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                    });
                }
                else
                {
                    try
                    {
                        this._logger?.Log("Error ProcessProtocolFullRegistrationAsync: " + ex.Message);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns true when any segment of the path, split on the platform separator, ends with a
        /// space. For C:\Data \Docs the segment "Data " ends with a space and the result is true;
        /// for C:\My Docs the space is inside a segment and the result is false. An empty segment
        /// from a trailing separator never matches.
        /// </summary>
        private bool CheckFolderSpaces(string folderPath)
        {
            string[] splits = folderPath.Split(Path.DirectorySeparatorChar);
            foreach (string split in splits)
            {
                if (split.EndsWith(' '))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Subscribes to the static protocol event. Subscribing twice makes each event run the
        /// handler twice, and the static event keeps this page referenced until
        /// DisposeProtocolListener removes the handler.
        /// </summary>
        private void SetupProtocolListener()
        {
            try
            {
                MauiProgram.ProtocolEvent += this.ProcessProtocolEvent;
            }
            catch
            {
                throw;
            }
        }

        private void DisposeProtocolListener()
        {
            try
            {
                MauiProgram.ProtocolEvent -= this.ProcessProtocolEvent;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Dispatches a protocol event by type. Each type needs exactly one argument under a fixed
        /// key; extra or missing arguments make the event be ignored without any message. Access
        /// tokens and project user tokens must parse as GUIDs, while the share folder path is
        /// passed on unchecked. Types not listed fall out of the switch and do nothing, and any
        /// exception is logged with its stack trace.
        /// </summary>
        private async void ProcessProtocolEvent(object? sender, EventArgs e)
        {
            try
            {
                ProtocolEventArgs? args = e as ProtocolEventArgs;
                if (args == null)
                {
                    return;
                }

                switch (args.ProtocolType)
                {
                    case ProtocolTypes.FullRegistration:
                        if (args.ProtocolArgs.Count != 1)
                        {
                            return;
                        }
                        else
                        {
                            // For an argument such as accesstoken=abc, the GUID parse fails and
                            // the event is dropped; on success the original string, not the parsed
                            // Guid, is handed on, so its formatting is kept as received.
                            if (!args.ProtocolArgs.TryGetValue("accesstoken", out string accessToken))
                            {
                                return;
                            }

                            if (!Guid.TryParse(accessToken, out Guid accessTokenGuid))
                            {
                                return;
                            }

                            await this.ProcessProtocolFullRegistrationAsync(accessToken);
                        }
                        break;
                    case ProtocolTypes.ShareFolder:
                        if (args.ProtocolArgs.Count != 1)
                        {
                            return;
                        }
                        else
                        {
                            if (!args.ProtocolArgs.TryGetValue("folderpath", out string folderPath))
                            {
                                return;
                            }

                            await this.ProcessProtocolShareFolderAsync(folderPath);
                        }
                        break;
                    case ProtocolTypes.OpenFolder:
                        if (args.ProtocolArgs.Count != 1)
                        {
                            return;
                        }
                        else
                        {
                            if (!args.ProtocolArgs.TryGetValue("projectUserToken", out string projectUserToken))
                            {
                                return;
                            }

                            // The parsed value is used only as a validity check; the token string
                            // is passed through unchanged.
                            if (!Guid.TryParse(projectUserToken, out Guid projectUserTokenGuid))
                            {
                                return;
                            }

                            this.ProcessProtocolOpenFolder(projectUserToken);
                        }
                        break;
                }
            }
            catch (Exception x)
            {
                try
                {
                    this._logger?.Log("Error processing protocol. " + x.Message + Environment.NewLine + x.StackTrace);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Opens the local folder of the project whose token matches ignoring case, unlike the
        /// other token lookups in this file, which compare with ==. An unknown token does nothing,
        /// and the null-conditional call makes a missing IFolderOpener a no-op.
        /// </summary>
        private void ProcessProtocolOpenFolder(string projectUserToken)
        {
            try
            {
                ProjectModel project = this.ProjectData.FirstOrDefault(project => string.Equals(project.ProjectUserToken, projectUserToken, StringComparison.OrdinalIgnoreCase));
                if (project != null)
                {
                    this.ServiceProvider.GetService<IFolderOpener>()?.Open(project.ProjectFolder);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the folder path and the initial menu name before loading the share project menu,
        /// so both fields are already set when the load runs.
        /// </summary>
        private async Task ProcessProtocolShareFolderAsync(string folderPath)
        {
            try
            {
                this._shareProjectFolder = folderPath;

                this._intialMenuToLoad = "Menu_ShareProject";
                await this.LoadMenuItemAsync("Menu_ShareProject");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies full-check events in batches. Each pass drains the whole queue into a local
        /// list, so events arriving mid-pass wait for the next pass. For finished checks it
        /// recomputes the pending upload size, creates, updates or removes the project's entry in
        /// UploadDownloadAvailable, and for every event with an entry it records whether the check
        /// is running and restyles the entry on the main thread.
        /// </summary>
        private void ProcessFullCheckEvents()
        {
            try
            {
                while (this._doProcess)
                {
                    List<FullCheckEventArgs> updownItemsFullCheckEvents = new List<FullCheckEventArgs>();
                    while (this._fullCheckEventQueue.TryDequeue(out FullCheckEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            updownItemsFullCheckEvents.Add(currEvent);
                        }
                    }

                    foreach (FullCheckEventArgs currEvent in updownItemsFullCheckEvents)
                    {
                        if (currEvent == null)
                        {
                            continue;
                        }

                        UploadDownloadModel foundUpDown = this.UploadDownloadAvailable.FirstOrDefault(updown => updown.ProjectUserToken == currEvent.ProjectUserToken);
                        if (currEvent.FullCheckRunning == false)
                        {
                            if (foundUpDown != null)
                            {
                                // Entries flagged with a critical error are left untouched by
                                // finished checks: no amount update and no status or style change.
                                if (foundUpDown.CriticalError)
                                {
                                    continue;
                                }
                            }

                            long uploadAmount = this.ServiceProvider.GetService<IProjectStorageChangeLocal>().GetTotalSize(currEvent.ProjectUserToken);
                            if (foundUpDown == null)
                            {
                                // A project with no entry and nothing to upload gets no new entry;
                                // a project missing from ProjectData is skipped as well.
                                if (uploadAmount == 0)
                                {
                                    continue;
                                }

                                ProjectModel currentProject = this.ProjectData.FirstOrDefault(item => item.ProjectUserToken == currEvent.ProjectUserToken);
                                if (currentProject == null)
                                {
                                    continue;
                                }

                                currentProject.UploadAmount = uploadAmount;

                                foundUpDown = this.AddUpdloadDownloadAvailable(currentProject);
                            }
                            else
                            {
                                // The entry is removed only when all four amounts are zero; for
                                // example upload and download transfer amounts of 0 and an upload
                                // size of 0 but a download amount of 3 keep it in the list.
                                if (foundUpDown.UploadData.TransferAmount == 0 && foundUpDown.DownloadData.TransferAmount == 0 && uploadAmount == 0 && foundUpDown.DownloadData.Amount == 0)
                                {
                                    this.UploadDownloadAvailable.Remove(foundUpDown);
                                    continue;
                                }
                            }

                            // Reference comparison: the entry currently being transferred keeps
                            // its upload amount so the running transfer's figures are not
                            // overwritten.
                            if (foundUpDown != this._runningTransfer)
                            {
                                foundUpDown.SetUploadAmount(uploadAmount);
                            }
                        }

                        // Update the style of the items in the list.
                        if (foundUpDown != null)
                        {
                            foundUpDown.SetFullCheckStatus(currEvent.FullCheckRunning);
                            // The style update is posted to the main thread without waiting, so
                            // the loop goes on before the restyle is done.
                            MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                this.SetUploadDownloadItemStyles(foundUpDown);
                            });
                        }
                    }

                    // Sleep on an additional loop so that our stop works quickly.
                    for (int i = 0; i < MainPage.ProcessingSleepSteps; i++)
                    {
                        // Each slice sleeps ProcessingSleepSteps milliseconds, repeated
                        // ProcessingSleepSteps times; with a value of 10 that is a pause of up to
                        // 100 ms, with a stop noticed within about 10 ms.
                        Thread.Sleep(MainPage.ProcessingSleepSteps);
                        if (this._doProcess == false)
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
        /// Applies project user events in batches drained from the queue. An active event adds an
        /// unknown user or updates a known one, an inactive event removes a known user, and an
        /// inactive event for an unknown user changes nothing. Events for projects not in
        /// ProjectData are skipped.
        /// </summary>
        private void ProcessProjectUserEvents()
        {
            try
            {
                while (this._doProcess)
                {
                    List<ProjectUserEventArgs> projectUserEvents = new List<ProjectUserEventArgs>();
                    while (this._projectUserEventQueue.TryDequeue(out ProjectUserEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            projectUserEvents.Add(currEvent);
                        }
                    }

                    foreach (ProjectUserEventArgs currEvent in projectUserEvents)
                    {
                        if (currEvent == null)
                        {
                            continue;
                        }

                        ProjectModel project = this.ProjectData.FirstOrDefault(item => item.ProjectUserToken == currEvent.ProjectUserToken);
                        if (project == null)
                        {
                            continue;
                        }

                        ProjectUserModel currentUser = project.ProjectUsers.FirstOrDefault(item => item.ExternalToken == currEvent.ExternalToken);
                        if (currEvent.IsActive == true && currentUser == null)
                        {
                            // Guards the cast: a share type value with no matching ShareTypes
                            // member skips the event, so no user is added with an undefined share
                            // type.
                            if (!Enum.IsDefined(typeof(ShareTypes), currEvent.ShareType))
                            {
                                continue;
                            }

                            project.ProjectUsers.Add(new ProjectUserModel(currEvent.ExternalToken, currEvent.Name, currEvent.Email, currEvent.DeviceName, (ShareTypes)currEvent.ShareType, currEvent.ShareDate));
                        }
                        else if (currEvent.IsActive == true && currentUser != null)
                        {
                            if (!Enum.IsDefined(typeof(ShareTypes), currEvent.ShareType))
                            {
                                continue;
                            }

                            // Only name, device name and share type are refreshed for an existing
                            // user; the email and share date from the event are not applied.
                            currentUser.Name = currEvent.Name;
                            currentUser.DeviceName = currEvent.DeviceName;
                            currentUser.ShareType = (ShareTypes)currEvent.ShareType;
                            switch (currentUser.ShareType)
                            {
                                case ShareTypes.OneWay:
                                    currentUser.ShareTypeDescription = "1-way";
                                    break;
                                case ShareTypes.TwoWay:
                                    currentUser.ShareTypeDescription = "2-way";
                                    break;
                                case ShareTypes.Blocked:
                                    currentUser.ShareTypeDescription = "Blocked";
                                    break;
                            }
                        }
                        else if (currEvent.IsActive == false && currentUser != null)
                        {
                            project.ProjectUsers.Remove(currentUser);
                        }

                        // After every event the project's list is purged of users whose
                        // ExternalToken is not a GUID; they are collected first and removed
                        // afterwards so the list is not changed while it is being searched.
                        List<ProjectUserModel> invalidCurrentUsers = project.ProjectUsers.FindAll(item => !Guid.TryParse(item.ExternalToken, out Guid valueGuid));
                        foreach (ProjectUserModel invalidCurrentUser in invalidCurrentUsers)
                        {
                            project.ProjectUsers.Remove(invalidCurrentUser);
                        }
                    }

                    // Sleep on an additional loop so that our stop works quickly.
                    for (int i = 0; i < MainPage.ProcessingSleepSteps; i++)
                    {
                        Thread.Sleep(MainPage.ProcessingSleepSteps);
                        if (this._doProcess == false)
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
        /// Applies realtime events in batches. A Logout key logs the user out on the main thread
        /// when they are logged in, and shows the alert only when the logout reports success; a
        /// Subscription key sets the subscription flag. Both keys in one event are both handled.
        /// </summary>
        private void ProcessRealtimeEvents()
        {
            try
            {
                while (this._doProcess)
                {
                    List<RealtimeDataEventArgs> realtimeEvents = new List<RealtimeDataEventArgs>();
                    while (this._realtimeEventQueue.TryDequeue(out RealtimeDataEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            realtimeEvents.Add(currEvent);
                        }
                    }

                    foreach (RealtimeDataEventArgs currEvent in realtimeEvents)
                    {
                        if (currEvent == null)
                        {
                            continue;
                        }

                        if (currEvent.RealtimeData.ContainsKey("Logout") == true)
                        {
                            // The logged-in check runs on this thread, while the logout itself is
                            // posted to the main thread without waiting.
                            if (this._userDetails.LoggedIn == true)
                            {
                                MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    if (await this.PerformLogOutAsync())
                                    {
                                        await DisplayAlert(this._uiLanguage.GetDisplayText("AutoLogout_Title"), this._uiLanguage.GetDisplayText("AutoLogout_Message_RemovedUser"), "OK");
                                    }
                                });
                            }
                        }

                        if (currEvent.RealtimeData.ContainsKey("Subscription") == true)
                        {
                            // Only the exact text Active turns the subscription on; any other
                            // value, including a different letter case, turns it off.
                            if (currEvent.RealtimeData["Subscription"].ToString() == "Active")
                            {
                                this._userDetails.Subscription = true;
                            }
                            else
                            {
                                this._userDetails.Subscription = false;
                            }
                        }
                    }

                    // Sleep on an additional loop so that our stop works quickly.
                    for (int i = 0; i < MainPage.ProcessingSleepSteps; i++)
                    {
                        Thread.Sleep(MainPage.ProcessingSleepSteps);
                        if (this._doProcess == false)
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
        /// Applies transfer status events in batches, keeping only the last event for each project
        /// in a pass. Status ERROR_CRITICAL sets the project's critical error flag,
        /// TRANSFER_ROLLBACK clears it and TRANSFER_COMPLETE resets the download item token; any
        /// other status is ignored.
        /// </summary>
        private void ProcessTransferEvents()
        {
            try
            {
                while (this._doProcess)
                {
                    List<FileTransferStatusArgs> transferEvents = new List<FileTransferStatusArgs>();
                    while (this._transferEventQueue.TryDequeue(out FileTransferStatusArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            transferEvents.Add(currEvent);
                        }
                    }

                    // GroupBy keeps events in their dequeue order within each group, so
                    // LastOrDefault is the most recent one per project. If ERROR_CRITICAL and then
                    // TRANSFER_COMPLETE arrive for one project in the same pass, only
                    // TRANSFER_COMPLETE is applied and the critical flag is left as it was.
                    List<FileTransferStatusArgs> transferEventsFinal = transferEvents.GroupBy(e=>e.ProjectUserToken).Select(e => e.LastOrDefault()).ToList();
                    foreach (FileTransferStatusArgs currEvent in transferEventsFinal)
                    {
                        if (currEvent != null)
                        {
                            ProjectModel project = this.ProjectData.FirstOrDefault(project => project.ProjectUserToken == currEvent.ProjectUserToken);
                            if (project != null)
                            {
                                if (currEvent.TransferStatus == "ERROR_CRITICAL")
                                {
                                    project.LastTransferCriticalError = true;
                                }
                                else if (currEvent.TransferStatus == "TRANSFER_ROLLBACK")
                                {
                                    project.LastTransferCriticalError = false;
                                }
                                else if (currEvent.TransferStatus == "TRANSFER_COMPLETE")
                                {
                                    // The reset through the service is started but not awaited;
                                    // the model's DownloadItemToken is then set directly on the
                                    // next line.
                                    this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveReset>().ResetTokenAsync(project);
                                    project.DownloadItemToken = "00000000-0000-0000-0000-000000000000";
                                }
                            }
                        }
                    }

                    // Sleep on an additional loop so that our stop works quickly.
                    for (int i = 0; i < MainPage.ProcessingSleepSteps; i++)
                    {
                        Thread.Sleep(MainPage.ProcessingSleepSteps);
                        if (this._doProcess == false)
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
    }
}
