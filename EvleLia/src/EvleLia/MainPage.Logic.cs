/*
 * Runs the main page's side menu and two of its screens: managing linked project folders and
 * choosing a folder to share. Pointer events restyle menu buttons, and a click counts only if it
 * lands on the button last pressed. LoadMenuItemAsync then maps that button's StyleId to a setup
 * routine, and each routine hides every "Content_" panel through ClearMenuContent before showing
 * its own. Handlers share page state: the selected and pressed menu buttons, the project open in
 * the summary, the chosen share folder, and the ProjectData, UploadDownloadAvailable and
 * ShareUsers collections. Event handlers catch and display exceptions, while helpers rethrow them
 * to the handler that called them.
 */
namespace EvleLia;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using GalmeFen.Authentication;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using LorraLix.Exceptions;
using LorraLix.Logging;

public partial class MainPage : ContentPage
    {
        #region MENU

        /// <summary>
        /// When the pointer leaves a menu button, this restores the unselected style, except on the
        /// selected button, so hover styling never replaces the selected look. If the resource is
        /// missing or is not a Style, the button keeps its current style.
        /// </summary>
        private void OnMenuPointerExited(object sender, PointerEventArgs e)
        {
            try
            {
                if (sender is not Button menuButton) { return; }
                if (menuButton == _selectedMenuObject) { return; }

                if (Resources.TryGetValue("ZPMenuButtonUnselected", out var previousSelectedStyle))
                {
                    if (previousSelectedStyle is Style psStyle) { menuButton.Style = psStyle; }
                }
            }
            catch (Exception ex) { _ = DisplayAlert("TODO: ERROR OnMenuPointerExited", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            return;
        }

        private void OnMenuPointerPressed(object sender, EventArgs e)
        {
            try
            {
                if (sender is not Button menuButton) { return; }
                // The pressed button is recorded before the selected check, so pressing the
                // already selected button still lets its click reload that screen.
                _pressedMenuObject = menuButton;
                if (menuButton == _selectedMenuObject) { return; }

                if (Resources.TryGetValue("ZPMenuButtonPressed", out var previousSelectedStyle))
                {
                    if (previousSelectedStyle is Style psStyle) { menuButton.Style = psStyle; }
                }
            }

            catch (Exception ex) { _ = DisplayAlert("TODO: ERROR OnMenuPointerPressed", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            return;
        }

        private async void OnMenuPointerClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not Button menuButton) { return; }
                // A click is acted on only if OnMenuPointerPressed recorded this same button, so a
                // press that began on another button does nothing.
                if (menuButton != _pressedMenuObject) { return; }

                // The button's StyleId carries the menu key that LoadMenuItemAsync switches on.
                await LoadMenuItemAsync(menuButton.StyleId, menuButton);
                return;
            }
            catch (Exception ex) { await DisplayAlert("TODO: ERROR OnMenuPointerClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            finally { }
            return;
        }

        /// <summary>
        /// Marks the matching menu button selected, then builds that screen. Any unrecognised key,
        /// null included, falls to the default and opens uploads and downloads. When no button is
        /// passed, SetSelectedMenuItem finds it by the key as an element name, so each key must
        /// also be the name of its button.
        /// </summary>
        private async Task LoadMenuItemAsync(string menuScreen, Button? menuButton = null)
        {
            try
            {
                switch (menuScreen)
                {
                    case "Menu_UploadsAndDownloads":
                        {
                            SetSelectedMenuItem("Menu_UploadsAndDownloads", menuButton);
                            SetupUploadsAndDownloads();
                            break;
                        }
                    case "Menu_ManageProjects":
                        {
                            SetSelectedMenuItem("Menu_ManageProjects", menuButton);
                            SetupManageProjects(true);
                            break;
                        }
                    case "Menu_ShareProject":
                        {
                            SetSelectedMenuItem("Menu_ShareProject", menuButton);
                            // This is the only awaited setup, because it may reopen and check the
                            // remembered share folder.
                            await SetupShareProjectAsync();
                            break;
                        }
                    case "Menu_AttachProject":
                        {
                            SetSelectedMenuItem("Menu_AttachProject", menuButton);
                            SetupAttachProject();
                            break;
                        }
                    case "Menu_About":
                        {
                            SetSelectedMenuItem("Menu_About", menuButton);
                            SetupAbout();
                            break;
                        }
                    default:
                        {
                            SetSelectedMenuItem("Menu_UploadsAndDownloads", menuButton);
                            SetupUploadsAndDownloads();
                            break;
                        }
                }
                return;
            }
            catch { throw; }
            finally { }
        }

        /// <summary>
        /// Deselects the previous button by re-enabling it and restoring its unselected style, then
        /// selects the new one. The old button is deselected even if the new one cannot be found,
        /// which leaves no button selected.
        /// </summary>
        private void SetSelectedMenuItem(string menuScreen, Button? menuButton = null)
        {
            try
            {
                if (_selectedMenuObject != null)
                {
                    _selectedMenuObject.IsEnabled = true;

                    if (Resources.TryGetValue("ZPMenuButtonUnselected", out var previousSelectedStyle))
                    {
                        if (previousSelectedStyle is Style psStyle) { _selectedMenuObject.Style = psStyle; }
                    }
                }
                if (menuButton == null)
                {
                    // A named element that is not a Button makes this cast throw. A missing name
                    // gives null, and the method returns with nothing selected.
                    menuButton = (Button)FindByName(menuScreen);
                    if (menuButton == null) { return; }
                }

                _selectedMenuObject = menuButton;
                if (Resources.TryGetValue("ZPMenuButtonSelected", out var nextSelectedStyle))
                {
                    if (nextSelectedStyle is Style nsStyle) { _selectedMenuObject.Style = nsStyle; }
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Hides every VerticalStackLayout anywhere in the page's visual tree whose StyleId starts
        /// with "Content_", which is how each screen panel is marked. Layouts without a StyleId are
        /// skipped. The list is built before any visibility changes, and each setup routine shows
        /// its own panel afterwards.
        /// </summary>
        private void ClearMenuContent()
        {
            try
            {
                var verticalStackLayouts = Content
                .GetVisualTreeDescendants()
                .Where(x => x is VerticalStackLayout y && y.StyleId != null && y.StyleId.StartsWith("Content_"))
                .Select(i => (VerticalStackLayout)i)
                .ToList();

                foreach (VerticalStackLayout vsl in verticalStackLayouts) { vsl.IsVisible = false; }
            }
            catch { throw; }
        }

        #endregion MENU

        #region MANAGE PROJECTS

        // SETUP
        private void SetupManageProjects(bool scrollToTop)
        {
            // scrollToTop is true when the screen opens from the menu or after a project is
            // unlinked, and false when returning from a summary, so the list keeps its scroll
            // position.
            try
            {
                ClearMenuContent();

                // SET DISPLAY OF NO PROJECTS FOUND + LOAD ALL EXISTING PROJECTS
                if (ProjectData.Count == 0)
                {
                    ManageProjects_NoAvailable.IsVisible = true;
                    AllProjectsGrid.IsVisible = false;
                }
                else
                {
                    ManageProjects_NoAvailable.IsVisible = false;
                    AllProjectsGrid.IsVisible = true;

                    // ScrollTo(0) brings the first project item into view.
                    if (scrollToTop) { AllProjectsGrid.ScrollTo(0); }
                }

                Content_ManageProjects.IsVisible = true;
                return;
            }
            catch { throw; }
            finally { }
        }

        // EVENTS - (VIEW & MANAGE) BUTTONS
        private async void OnViewButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not ZPFolderButton viewButton) { return; }
                // The button is disabled while it works so repeat clicks are ignored, and it gets
                // the unselected style so it does not stay looking pressed.
                viewButton.IsEnabled = false;

                if (Resources.TryGetValue("ZPViewButtonUnselected", out var unselectedStyle))
                {
                    if (unselectedStyle is Style usStyle) { viewButton.Style = usStyle; }
                }

                // The folder opens through the platform's IFolderOpener only if it still exists on
                // disk. If no such service is registered, nothing happens. A missing folder
                // instead shows an alert that has the path formatted into its text.
                if (Directory.Exists(viewButton.ProjectFolder))
                {
                    if (ServiceProvider.GetService<IFolderOpener>() is IFolderOpener fo) { fo.Open(viewButton.ProjectFolder); }
                }
                else
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_Open_Project_Title"), string.Format(_uiLanguage.GetDisplayText("Main_Open_Project_Content"), viewButton.ProjectFolder), "OK");
                }

                viewButton.IsEnabled = true;
                return;
            }
            catch (Exception ex) { await DisplayAlert("TODO: ERROR OnViewButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            return;
        }

        private async void OnManageProjectButtonClickedAsync(object sender, EventArgs e)
        {
            // The sender is checked outside the try so the button is known to the re-enable line
            // after the catch.
            if (sender is not ZPProjectButton manageButton) { return; }

            try
            {
                manageButton.IsEnabled = false;

                // SET MANAGE BUTTON TO UNSELECTED BACKGROUND
                if (Resources.TryGetValue("ZPArrowButtonUnselected", out var psStyle))
                {
                    if (psStyle is Style previousSelectedStyle) { manageButton.Style = previousSelectedStyle; }
                }

                // FIND PROJECT
                var manageProject = ProjectData.Where(project => project.ProjectUserToken == manageButton.ProjectUserToken).FirstOrDefault();

                // LOAD MANAGE PROJECT SUMMARY + NEXT MENU
                if (manageProject != null) { await SetupManageProjectSummaryAsync(manageProject); }

                manageButton.IsEnabled = true;
            }
            catch (Exception ex) { await DisplayAlert("TODO: ERROR OnManageProjectButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }

            // Re-enabling here as well keeps the button usable after an error has been shown.
            manageButton.IsEnabled = true;
            return;
        }

        // MANAGE PROJECT SUMMARY
        private async Task SetupManageProjectSummaryAsync(ProjectModel manageProjectSummaryProject)
        {
            try
            {
                // The project is stored before anything else, because the unlink and send-emails
                // handlers later act on this stored project.
                _manageProjectSummaryProject = manageProjectSummaryProject;
                var projectSizeSummary = await ServiceProvider.GetService<IProjectGetSizeLocal>().GetProjectSizeAsync(_manageProjectSummaryProject.ProjectUserToken);

                // PROJECT DETAILS
                SummaryProject.Text = "Manage Folder - " + _manageProjectSummaryProject.DisplayName;
                Summary_ProjectName.Text = _manageProjectSummaryProject.DisplayName;
                Summary_ProjectFolderPath.Text = _manageProjectSummaryProject.ProjectFolder;
                // Folder and file counts and the total byte size all come from the local size
                // query for this project's token.
                Summary_TotalFolders.Text = projectSizeSummary.FolderCount.ToString();
                Summary_TotalFiles.Text = projectSizeSummary.FileCount.ToString();
                Summary_TotalSize.Text = SizeFormatter.FormatByteAmount(projectSizeSummary.TotalSize);
                ProcessCheckboxWithTextClicked(Summary_SendEmails, _manageProjectSummaryProject.SendEmails);

                // VIEW OTHERS
                TabProjectActivity.IsVisible = manageProjectSummaryProject.Owner;
                TabProjectUsers.IsVisible = manageProjectSummaryProject.Owner;
                ProjectActivityContent.IsVisible = false;
                ProjectUsersContent.IsVisible = false;

                // Both collections are cleared for every project, so non-owners see empty lists
                // and a previous project's rows never stay behind.
                ProjectSummaryUserUsage.Clear();
                ProjectSummaryUsers.Clear();
                if (manageProjectSummaryProject.Owner)
                {
                    // PROJECT ACTIVITY
                    var projectUserUsage = await ServiceProvider.GetService<IProjectUserUsageRetrieveLocal>().RetrieveAsync(manageProjectSummaryProject);
                    if (projectUserUsage.Count == 0)
                    {
                        ProjectUserUsageCollection.IsVisible = false;
                        UserSummary_NoUsage.IsVisible = true;
                    }
                    else
                    {
                        ProjectUserUsageCollection.IsVisible = true;
                        UserSummary_NoUsage.IsVisible = false;

                        foreach (var projectUsage in projectUserUsage)
                        {
                            // The label joins two codes. For example, TransferType "SYNCUP" with
                            // status "ERROR" gives "Upload failed". An unknown type gives
                            // "Unknown", and an unknown status leaves only the type word.
                            string action = "Unknown";
                            if (projectUsage.TransferType == "SYNCUP") { action = "Upload"; }
                            else if (projectUsage.TransferType == "SYNCDOWN") { action = "Download"; }

                            if (projectUsage.TransferStatus == "COMPLETE") { action += " complete"; }
                            else if (projectUsage.TransferStatus == "INPROGRESS") { action += " in progress"; }
                            else if (projectUsage.TransferStatus == "ERROR") { action += " failed"; }

                            string date = projectUsage.TransferDate;
                            // A parseable date is converted with ToLocalTime and shown as
                            // day/month/year with seconds. An unparseable one is shown as the raw
                            // string.
                            if (DateTime.TryParse(date, out DateTime cngDate)) { date = cngDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"); }

                            ProjectSummaryUserUsage.Add(new ProjectUserUsageModel(projectUsage.Name, projectUsage.Email, projectUsage.DeviceName, string.Empty, action, date));
                        }
                    }

                    // PROJECT USERS
                    foreach (var projectUser in manageProjectSummaryProject.ProjectUsers.OrderBy(item => item.Name))
                    {
                        string date = projectUser.ShareDate;

                        if (DateTime.TryParse(date, out DateTime cngDate))
                        {
                            // The age limit applies only to parseable dates, so a pending user
                            // whose ShareDate cannot be parsed is still listed.
                            if (projectUser.DeviceName == "Pending")
                            {
                                // Do not show pending project users over 7 days old
                                if ((DateTime.UtcNow - cngDate).TotalSeconds > 604800) { continue; }
                            }

                            date = cngDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
                        }

                        var newProjectUser = new ProjectUserModel(projectUser.ExternalToken, projectUser.Name, projectUser.Email, projectUser.DeviceName, projectUser.ShareType, date);
                        // Share types other than these three leave ShareTypeDescription unset.
                        switch (newProjectUser.ShareType)
                        {
                            case ShareTypes.OneWay: newProjectUser.ShareTypeDescription = "1-way"; break;
                            case ShareTypes.TwoWay: newProjectUser.ShareTypeDescription = "2-way"; break;
                            case ShareTypes.Blocked: newProjectUser.ShareTypeDescription = "Blocked"; break;
                        }

                        ProjectSummaryUsers.Add(newProjectUser);
                    }
                }

                // SET TYPE & DETAILS TO INITIALLY DISPLAY
                ProcessTabClicked(TabProjectDetails);

                // LOAD MANAGE PROJECT SUMMARY MENU
                ClearMenuContent();
                Content_ManageProjectsSummary.IsVisible = true;
                return;
            }
            catch { throw; }
            finally { }
        }

        // EVENTS - BACK BUTTON
        private async void OnBackToManageProjectsButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not Button backButton) { return; }
                backButton.IsEnabled = false;

                if (Resources.TryGetValue("ZPBackButtonUnselected", out var unselectedStyle))
                {
                    if (unselectedStyle is Style usStyle) { backButton.Style = usStyle; }
                }

                // false keeps the list at its current scroll position instead of jumping to the
                // top.
                SetupManageProjects(false);
                backButton.IsEnabled = true;
                return;
            }
            catch (Exception ex) { await DisplayAlert("TODO: ERROR OnBackToManageProjectsButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            return;
        }

        // EVENTS - MANAGE SUMMARY BUTTONS
        private async void OnUnlinkProjectButtonClickedAsync(object sender, EventArgs e)
        {
            // Nothing happens unless a project is open in the summary.
            if (_manageProjectSummaryProject == null) { return; }
            if (sender is not Button unlinkButton) { return; }

            try
            {
                unlinkButton.IsEnabled = false;

                if (Resources.TryGetValue("ZPActionButtonUnselected", out var unselectedStyle))
                {
                    if (unselectedStyle is Style usStyle) { unlinkButton.Style = usStyle; }
                }

                // Answering No re-enables the button and leaves the project linked.
                if (!await DisplayAlert(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("Main_Delete_Confirm"), "Yes", "No"))
                {
                    unlinkButton.IsEnabled = true;
                    return;
                }

                // When the remove processor reports failure, the button is re-enabled and the
                // local lists are left unchanged.
                if (!await ServiceProvider.GetService<IProjectRemoveProcessor>().RemoveAsync(_manageProjectSummaryProject.ProjectUserToken, _settings))
                {
                    unlinkButton.IsEnabled = true;
                    return;
                }

                // After a successful remove, the project is dropped from the uploads/downloads
                // list and from ProjectData. The summary selection is cleared and the list reloads
                // at the top.
                var upDown = UploadDownloadAvailable.Where(updown => updown.ProjectUserToken == _manageProjectSummaryProject.ProjectUserToken).FirstOrDefault();
                if (upDown != null) { UploadDownloadAvailable.Remove(upDown); }
                ProjectData.Remove(_manageProjectSummaryProject);
                _manageProjectSummaryProject = null;

                SetupManageProjects(true);
            }
            catch (PelmerexOutOfDateException)
            {
                var updateCheck = await ServiceProvider.GetService<IUpdateChecker>().CheckForUpdateAsync(_settings);
                await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("ManageProjectSummary_Disconnect_ERROR_PELMEREXOUTOFDATE"), updateCheck.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                // A failure in logging is swallowed so the user still sees the disconnect error
                // alert.
                try { _logger?.Log("Error disconnecting project. " + ex.Message); } catch { /* Do Nothing */ }

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("ManageProjectSummary_Disconnect_DefaultError"), "OK");
            }

            unlinkButton.IsEnabled = true;
            return;
        }

        private async void OnSendEmailsButtonClickedAsync(object sender, EventArgs e)
        {
            if (sender is not Button sendEmailsButton) { return; }
            if (_manageProjectSummaryProject == null) { return; }

            try
            {
                sendEmailsButton.IsEnabled = false;

                // The toggled value is saved first, and the in-memory flag and checkbox change
                // only after the save returns. If the save throws, both stay as they were.
                await ServiceProvider.GetService<IProjectUpdateEmailStatusLocal>().SetSendEmailsAsync(_manageProjectSummaryProject.ProjectUserToken, !_manageProjectSummaryProject.SendEmails);
                _manageProjectSummaryProject.SendEmails = !_manageProjectSummaryProject.SendEmails;
                ProcessCheckboxWithTextClicked(Summary_SendEmails, _manageProjectSummaryProject.SendEmails);
                sendEmailsButton.IsEnabled = true;

                return;
            }
            catch (Exception ex)
            {
                await DisplayAlert("TODO: ERROR OnUnlinkProjectButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
            }

            sendEmailsButton.IsEnabled = true;
            return;
        }

        #endregion MANAGE PROJECTS

        #region SHARE PROJECT

        // SETUP
        private async Task SetupShareProjectAsync()
        {
            try
            {
                ClearMenuContent();

                // CHECK FOLLOWING
                if (!_userDetails.LoggedIn) { SetupLogIn(); return; }
                if (!_userDetails.Subscription) { SetupSubscribe(); return; }

                // An empty _shareProjectFolder means no folder has been chosen yet. Otherwise the
                // folder is opened again, which checks it again. If it was already loaded,
                // DisplayAllowedProject returns early, so rows the user entered are kept.
                if (_shareProjectFolder == string.Empty) { ResetShareProjectScreen(); }
                else { await OpenShareProjectFolderAsync(_shareProjectFolder); }
                Content_ShareProject.IsVisible = true;
            }
            catch { throw; }
            finally { }
        }

        // EVENTS
        private async void OnShareProjectBrowseButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not Button browseButton) { return; }
                browseButton.IsEnabled = false;

                if (Resources.TryGetValue("ZPActionButtonUnselected", out var unselectedStyle))
                {
                    if (unselectedStyle is Style usStyle) { browseButton.Style = usStyle; }
                }

                string folderPath = await ServiceProvider.GetService<IFolderPicker>().PickFolderAsync();
                // The picked path is normalised before it is compared, so choosing the current
                // folder again does nothing. An empty or null path is ignored later in
                // OpenShareProjectFolderAsync.
                if (PathFormatter.FormatPath(folderPath) == _shareProjectFolder)
                {
                    browseButton.IsEnabled = true;
                    return;
                }

                await OpenShareProjectFolderAsync(folderPath);
                browseButton.IsEnabled = true;
                return;
            }
            catch (Exception ex) { await DisplayAlert("TODO: ERROR OnShareProjectBrowseButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK"); }
            return;
        }

        /// <summary>
        /// Shows the prompt text and hides the share form. _shareProjectFolder is not cleared here.
        /// </summary>
        private void ResetShareProjectScreen()
        {
            try
            {
                ShareProjectPath.Text = _uiLanguage.GetDisplayText("ShareProject_Path");
                PageShareProjectContent.IsVisible = false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Checks a folder before it is offered for sharing. The normalised path is matched against
        /// ProjectData, and a known project is refused if the user is not its owner or its last
        /// transfer had a critical error. IAuthenticatePath then decides. Only Allowed shows the
        /// share form, and every other result shows its own alert while leaving any folder already
        /// shown in place.
        /// </summary>
        private async Task OpenShareProjectFolderAsync(string folderPath)
        {
            try
            {
                if (string.IsNullOrEmpty(folderPath)) { return; }

                folderPath = PathFormatter.FormatPath(folderPath);

                var projectData = ProjectData.FirstOrDefault(item => item.ProjectFolder == folderPath);
                if (projectData != null)
                {
                    if (!projectData.Owner)
                    {
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_AnotherOwner"), "OK");
                        return;
                    }

                    if (projectData.LastTransferCriticalError)
                    {
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_CriticalError"), "OK");
                        return;
                    }
                }

                var pathAuth = await ServiceProvider.GetService<IAuthenticatePath>().AuthenticateAsync(folderPath);
                switch (pathAuth)
                {
                    case PathAuthentication.Allowed: DisplayAllowedProject(folderPath); break;
                    case PathAuthentication.SubFolder:
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderExists_Label_Main"), "OK");
                        break;
                    case PathAuthentication.ParentFolder:
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderParent_Label_Main"), "OK");
                        break;
                    case PathAuthentication.Restricted:
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderRestricted_Label_Main"), "OK");
                        break;
                    case PathAuthentication.FolderEndsWithSpace:
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"), "OK");
                        break;
                    default:
                        await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_DefaultError"), "OK");
                        break;
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Fills the share form for a folder that has passed the checks. Reloading the path already
        /// shown returns at once, so user rows that have been entered survive.
        /// </summary>
        private void DisplayAllowedProject(string folderPath)
        {
            try
            {
                if (folderPath == _shareProjectAlreadyLoaded) { return; }
                _shareProjectAlreadyLoaded = folderPath;

                _shareProjectFolder = folderPath;
                PageShareProjectContent.IsVisible = true;
                ShareProjectPath.Text = "You are about to share " + folderPath;
                ShareProjectMessage.Text = string.Empty;
                ShareUsers.Clear();

                // SET UPLOAD/UNITY TYPE - DISPLAY EXISTING PROJECT USERS
                var currentProject = ProjectData.Where(thisProject => thisProject.ProjectFolder == folderPath).FirstOrDefault();
                // A folder that is not yet a project defaults to file transfer and passes true to
                // ToggleLockedControls. An existing project shows its stored type and passes
                // false.
                if (currentProject == null)
                {
                    ProcessRadioWithTextClicked(TransferTypeFileBtn);
                    ToggleLockedControls(true);
                }
                else
                {
                    if (currentProject.ProjectType == ProjectTypes.FileTransfer) { ProcessRadioWithTextClicked(TransferTypeFileBtn); }
                    else { ProcessRadioWithTextClicked(TransferTypeUnityBtn); }
                    ToggleLockedControls(false);

                    foreach (ProjectUserModel projectUser in currentProject.ProjectUsers)
                    {
                        string shareType = "";

                        // Share types other than these three leave the text empty.
                        switch (projectUser.ShareType)
                        {
                            case ShareTypes.TwoWay: shareType = ShareTypeTwoWay; break;
                            case ShareTypes.OneWay: shareType = ShareTypeOneWay; break;
                            case ShareTypes.Blocked: shareType = ShareTypeBlocked; break;
                        }

                        // Each row gets its own ID so that CheckInitialShareTypeAsync, which runs
                        // on the thread pool and is not awaited, can find the row later.
                        var uniqueID = Guid.NewGuid().ToString();

                        // Existing users are added with NewUser false.
                        ShareUsers.Add(new ShareFolderUser(uniqueID, projectUser.Email, false, false));
                        _ = Task.Run(async () => { await CheckInitialShareTypeAsync(uniqueID, shareType); });
                    }
                }

                // ADD DEFAULT USER GRID ROW
                AddNewShareUser();

                // CHECK VIRTUAL USER NUMBER
                ToggleShareButtons();

                // The scroll call is not awaited.
                PageShareProjectContent.ScrollToAsync(0, 0, false);
            }
            catch { throw; }
        }

        /// <summary>
        /// Appends a blank new-user row that cannot be deleted and makes the row before it
        /// deletable if that row was also new. So the last blank row is never deletable. For
        /// example, with existing rows A and B and blank row C, adding D makes C deletable, while A
        /// and B stay unchanged because they are not new.
        /// </summary>
        private void AddNewShareUser()
        {
            var uniqueID = Guid.NewGuid().ToString();
            ShareUsers.Add(new ShareFolderUser(uniqueID, "", true, false));

            if (ShareUsers.Count > 1)
            {
                if (ShareUsers[ShareUsers.Count - 2].NewUser) { ShareUsers[ShareUsers.Count - 2].CanDelete = true; }
            }

            // New rows start as one-way shares.
            _ = Task.Run(async () => { await CheckInitialShareTypeAsync(uniqueID, ShareTypeOneWay); });
        }

        #endregion SHARE PROJECT
    }
