/*
 * Code-behind for the main page's share-folder form, subscription view, top bar and sidebar. Each
 * recipient in ShareUsers appears as a Grid row with a Label holding the row's unique id, an email
 * Entry and share-type radio buttons. The email handlers grow and shrink ShareUsers as rows are
 * typed into or emptied, and ToggleShareButtons switches between backup and share after each
 * change. The share handler checks settings, confirms with the user, checks storage and registers
 * or updates the project. It then reloads the project's users, may schedule an upload, and
 * switches to the uploads menu.
 */
using EvleLia.Controls;

namespace EvleLia;

public partial class MainPage : ContentPage
{
    #region Share Folder

    /// <summary>
    /// With exactly one entry in ShareUsers, backup is enabled and share is disabled; with any
    /// other count it is the reverse, so three rows give a disabled backup button and an enabled
    /// share button. Both styles are looked up by key in the page Resources, and if a key is
    /// missing or holds no Style, only IsEnabled changes and the button keeps its current style.
    /// </summary>
    private void ToggleShareButtons()
    {
        Style? previewStyle = null;
        if (Resources.TryGetValue("ZPActionButtonOrangeUnselected", out var resource1))
        {
            if (resource1 is Style foundStyle)
            {
                previewStyle = foundStyle;
            }
        }

        Style? disabledStyle = null;
        if (Resources.TryGetValue("ZPActionButtonOrangeDisabled", out var resource2))
        {
            if (resource2 is Style foundStyle)
            {
                disabledStyle = foundStyle;
            }
        }

        if (ShareUsers.Count == 1)
        {
            BackupProjectBtn.IsEnabled = true;
            if (previewStyle is not null)
            {
                BackupProjectBtn.Style = previewStyle;
            }

            ShareProjectBtn.IsEnabled = false;
            if (disabledStyle is not null)
            {
                ShareProjectBtn.Style = disabledStyle;
            }
        }
        else
        {
            BackupProjectBtn.IsEnabled = false;
            if (disabledStyle is not null)
            {
                BackupProjectBtn.Style = disabledStyle;
            }

            ShareProjectBtn.IsEnabled = true;
            if (previewStyle is not null)
            {
                ShareProjectBtn.Style = previewStyle;
            }
        }
    }

    /// <summary>
    /// Waits 200 ms before the lookup, so a row added just before this call can be in the visual
    /// tree. It then finds the radio button whose x:Name equals shareType inside that row and runs
    /// ProcessRadioCheckboxClicked on the main thread. If the row or button is not found it returns
    /// without effect, and any exception is swallowed.
    /// </summary>
    private async Task CheckInitialShareTypeAsync(string uniqueID, string shareType)
    {
        try
        {
            await Task.Delay(200);

            var shareUserGrid = RetrieveShareUserGridFromUniqueID(uniqueID);
            if (shareUserGrid is null)
            {
                return;
            }

            var initialButton = shareUserGrid.FindByName<ZPRadioButton>(shareType);
            if (initialButton is null)
            {
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(() => { ProcessRadioCheckboxClicked(initialButton); });
        }
        catch
        {
            // Do nothing.
        }
    }

    /// <summary>
    /// Walks every descendant of the page Content and takes the first Label whose Text equals
    /// uniqueID, then returns that label's parent only if it is a Grid. This depends on the id text
    /// being unique among all labels on the page, and it costs a full tree walk on each call.
    /// </summary>
    private Grid? RetrieveShareUserGridFromUniqueID(string uniqueID)
    {
        try
        {
            var label = this.Content
                .GetVisualTreeDescendants()
                .Where(x => x is Label labelFind && labelFind.Text == uniqueID)
                .Select(i => (Label)i)
                .FirstOrDefault();

            if (label is null)
            {
                return null;
            }

            if (label.Parent is Grid grid)
            {
                return grid;
            }

            return null;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Reads the Label named "UniqueRowID" through the grid's name scope. string.Empty means no
    /// such label, and the email handler treats that as a grid that is not a recipient row.
    /// </summary>
    private string RetrieveShareUserUniqueID(Grid grid)
    {
        try
        {
            var labelID = grid.FindByName<Label>("UniqueRowID");
            if (labelID is null)
            {
                return string.Empty;
            }

            return labelID.Text;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Passing true enables both transfer-type buttons and false disables them.
    /// </summary>
    private void ToggleLockedControls(bool isLocked)
    {
        try
        {
            TransferTypeFileBtn.IsEnabled = isLocked;
            TransferTypeUnityBtn.IsEnabled = isLocked;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Keeps the recipient list in step with typing. Text in the last row appends a new row.
    /// Emptying the second-to-last row drops the last row if that row is also empty. For example,
    /// with rows [A, B], typing in B gives [A, B, C]; clearing B again removes C, and B, now last,
    /// gets CanDelete = false.
    /// </summary>
    private void OnSharedUserEmailChange(object? sender, TextChangedEventArgs e)
    {
        try
        {
            var entry = sender as Entry;
            // A null Text returns before the style update, the row lookup and the button toggle.
            if (entry?.Text is null)
            {
                return;
            }

            UpdateEntryStyle(entry);

            var grid = entry.Parent as Grid;
            if (grid is null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(grid);
            // Entries whose grid has no UniqueRowID label are ignored here.
            if (rowUniqueID == string.Empty)
            {
                return;
            }

            if (entry.Text.Length > 0)
            {
                // Only the last row triggers an append, so typing more characters into earlier
                // rows never adds rows.
                if (ShareUsers[ShareUsers.Count - 1].UniqueID == rowUniqueID)
                {
                    AddNewShareUser();
                }
            }
            else
            {
                // The Count > 1 check keeps the Count - 2 index from going negative.
                if (ShareUsers.Count > 1)
                {
                    if (ShareUsers[ShareUsers.Count - 2].UniqueID == rowUniqueID)
                    {
                        var currentLastGrid = RetrieveShareUserGridFromUniqueID(ShareUsers[ShareUsers.Count - 1].UniqueID);
                        if (currentLastGrid is null)
                        {
                            return;
                        }

                        // The cast throws if the "UserEmail" element is not an Entry; the
                        // exception reaches the catch below and is shown in an alert.
                        var currentLastEntry = (Entry)currentLastGrid.FindByName("UserEmail");
                        if (currentLastEntry is null)
                        {
                            return;
                        }

                        if (currentLastEntry.Text.Length == 0)
                        {
                            ShareUsers.RemoveAt(ShareUsers.Count - 1);
                            // The row that becomes last loses its delete option, which matches the
                            // delete handler's refusal to remove the last row.
                            ShareUsers[ShareUsers.Count - 1].CanDelete = false;
                        }
                    }
                }
            }

            // Reached only when no early return was taken, so the backup/share buttons reflect the
            // list after any add or remove.
            ToggleShareButtons();
        }
        catch (Exception ex)
        {
            // Shows the exception message and stack trace instead of letting the event handler
            // throw.
            _ = DisplayAlert("TODO: ERROR OnSharedUserEmailChange", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }

    /// <summary>
    /// When an entry loses focus while empty, its recipient is removed from ShareUsers unless it is
    /// the last row, so the trailing row stays for new input.
    /// </summary>
    private void OnSharedUserEmailUnfocused(object? sender, FocusEventArgs e)
    {
        try
        {
            var entry = sender as Entry;
            if (entry is null)
            {
                return;
            }

            var grid = entry.Parent as Grid;
            if (grid is null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(grid);
            if (entry.Text.Length == 0)
            {
                // The Count > 0 check keeps the last-index access from going out of range on an
                // empty list.
                if (ShareUsers.Count > 0 && ShareUsers[ShareUsers.Count - 1].UniqueID != rowUniqueID)
                {
                    var shareFolderUser = ShareUsers.Where(user => user.UniqueID == rowUniqueID).FirstOrDefault();
                    if (shareFolderUser != null)
                    {
                        ShareUsers.Remove(shareFolderUser);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _ = DisplayAlert("TODO: ERROR OnSharedUserEmailUnfocused", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }

    /// <summary>
    /// Removes the recipient whose row holds the clicked button and refreshes the backup/share
    /// buttons. A click on the last row's button does nothing.
    /// </summary>
    private void OnSharedUserDeleteButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            var button = sender as Button;
            if (button is null)
            {
                return;
            }

            var grid = button.Parent as Grid;
            if (grid is null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(grid);
            if (ShareUsers[ShareUsers.Count - 1].UniqueID == rowUniqueID)
            {
                return;
            }

            // Matches by UniqueID, so only the first recipient with that id is removed.
            var shareFolderUser = ShareUsers.Where(user => user.UniqueID == rowUniqueID).FirstOrDefault();
            if (shareFolderUser != null)
            {
                ShareUsers.Remove(shareFolderUser);
                ToggleShareButtons();
            }
        }
        catch (Exception ex)
        {
            _ = DisplayAlert("TODO: ERROR OnSharedUserDeleteButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }

    /// <summary>
    /// Each check that fails shows an alert, re-enables the button and returns early from inside
    /// the try. Those returns skip the final re-enable at the end of the method.
    /// </summary>
    private async void OnShareProjectShareButtonClickedAsync(object? sender, EventArgs e)
    {
        var shareButton = sender as Button;
        if (shareButton is null)
        {
            return;
        }

        try
        {
            // The button stays disabled and restyled while the work runs, which blocks a second
            // click from starting a second share.
            shareButton.IsEnabled = false;
            if (Resources.TryGetValue("ZPActionButtonOrangeUnselected", out var resource))
            {
                if (resource is Style foundStyle)
                {
                    shareButton.Style = foundStyle;
                }
            }

            // Projects are matched by folder path, and null means the folder is not yet in
            // ProjectData, so the register branch runs further down.
            var currentProject = ProjectData.Where(project => project.ProjectFolder == _shareProjectFolder).FirstOrDefault();
            // A project whose last transfer ended in a critical error cannot be shared again from
            // here.
            if (currentProject != null && currentProject.LastTransferCriticalError)
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Browse_CriticalError"),
                    "OK");

                shareButton.IsEnabled = true;
                return;
            }

            // FileTransfer is the default, and Unity is used only when its radio button is
            // checked.
            var chosenShareType = GalmeFen.Helper.ProjectTypes.FileTransfer;
            if (TransferTypeUnityBtn.Checked)
            {
                chosenShareType = GalmeFen.Helper.ProjectTypes.Unity;
            }

            // A Unity share needs the folder to pass the IsUnity check.
            if (chosenShareType == GalmeFen.Helper.ProjectTypes.Unity && !ServiceProvider!.GetService<GalmeFen.Authentication.IAuthenticateUnity>()!.IsUnity(_shareProjectFolder))
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_InvalidUnity"),
                    "OK");

                shareButton.IsEnabled = true;
                return;
            }

            // A message is required only when more than one row exists; a single-row backup needs
            // none.
            if (ShareUsers.Count > 1 && string.IsNullOrEmpty(ShareProjectMessage.Text))
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_MissingMessage"),
                    "OK");

                shareButton.IsEnabled = true;
                return;
            }

            // One row means a backup, so the backup confirmation is shown; any other count gets
            // the share confirmation.
            if (ShareUsers.Count == 1)
            {
                var backupResult = await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Backup_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Backup_Confirm"),
                    "Yes",
                    "No");

                if (!backupResult)
                {
                    shareButton.IsEnabled = true;
                    return;
                }
            }
            else
            {
                var shareResult = await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Confirm"),
                    "Yes",
                    "No");

                if (!shareResult)
                {
                    shareButton.IsEnabled = true;
                    return;
                }
            }

            // Check storage.
            var projectStorageCheck = ServiceProvider!.GetService<GalmeFen.Projects.IProjectStorageCheck>()!;
            // An existing project is checked by its model and a new folder by its path. Both calls
            // pass the row count, including any trailing blank row.
            GalmeFen.Models.StorageModel storageModel;
            if (currentProject is not null)
            {
                storageModel = await projectStorageCheck.CheckStorageAsync(currentProject, ShareUsers.Count, _settings!);
            }
            else
            {
                storageModel = await projectStorageCheck.CheckStorageAsync(_shareProjectFolder, ShareUsers.Count, _settings!);
            }

            if (!storageModel.Passed)
            {
                // An owner is offered a purchase. A non-owner only gets an alert and the share
                // stops.
                if (storageModel.IsOwner)
                {
                    // The deficit is formatted with SizeFormatter for owners; the non-owner
                    // message below receives the raw StorageDeficit number.
                    var resultAdd = await DisplayAlert(
                        _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                        string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Label_Main"), EvleLia.Helper.SizeFormatter.FormatByteAmount(storageModel.StorageDeficit, 1)),
                        "Purchase",
                        "Cancel");

                    if (!resultAdd)
                    {
                        shareButton.IsEnabled = true;
                        return;
                    }

                    // Log into web account and jump to purchase page.
                    var purchaseToken = await ServiceProvider!.GetService<GalmeFen.Authentication.IAuthenticateAutoLogin>()!.AuthenticateAsync(_userDetails!, "mybilling", _settings!);
                    // "LOGINFAIL" and any other token that does not parse as a Guid each stop with
                    // their own alert. A Guid token opens the account billing page in the browser,
                    // and the share stops there in every case.
                    if (purchaseToken == "LOGINFAIL")
                    {
                        await DisplayAlert(
                            _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                            _uiLanguage.GetDisplayText("ShareFolder_Purchase_LoginError"),
                            "OK");

                        shareButton.IsEnabled = true;
                        return;
                    }
                    else if (!Guid.TryParse(purchaseToken, out Guid commandGuid))
                    {
                        await DisplayAlert(
                            _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                            _uiLanguage.GetDisplayText("ShareFolder_Purchase_Error"),
                            "OK");

                        shareButton.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        // The URL joins the account host from settings, the returned command
                        // token, the user's login token and the device token.
                        var purchaseURL = new Uri($"https://{_settings!.WebsiteAccountURL}/appsso?commandtoken={purchaseToken}&logintoken={_userDetails!.LoginToken}&devicetoken={_settings!.DeviceToken}");

                        await Browser.Default.OpenAsync(purchaseURL, BrowserLaunchMode.SystemPreferred);

                        shareButton.IsEnabled = true;
                        return;
                    }
                }
                else
                {
                    // Non-owners only see how much space is missing; nothing is offered.
                    await DisplayAlert(
                        _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                        string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Share_NotOwner"), storageModel.StorageDeficit),
                        "OK");

                    shareButton.IsEnabled = true;
                    return;
                }
            }

            // Process users.
            var usersToShare = ProcessUserModelTranslation(ShareUsers.ToList());

            // Register project.
            if (currentProject is null)
            {
                // A null result from registration stops the flow without an alert. On success the
                // new project is added to ProjectData on the main thread.
                var newProject = await ServiceProvider!.GetService<GalmeFen.Projects.IProjectCreate>()!.RegisterAsync(_shareProjectFolder, chosenShareType, usersToShare!, _settings!);
                currentProject = newProject;
                if (currentProject is null)
                {
                    shareButton.IsEnabled = true;
                    return;
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    ProjectData.Add(currentProject);
                });
            }
            else
            {
                // Just ensure users are set.
                ServiceProvider!.GetService<GalmeFen.Projects.IProjectUpdateUserListLocal>()!.UpdateUsers(currentProject.ProjectUserToken, usersToShare!);
            }

            // Repopulate users.
            var projectUserListRetrieveLocal = ServiceProvider!.GetService<GalmeFen.Projects.IProjectUserListRetrieveLocal>()!;
            // Clearing before the refill leaves ProjectUsers holding only the users read back from
            // local storage, with nothing stale from before the update.
            currentProject.ProjectUsers.Clear();
            currentProject.ProjectUsers.AddRange(await projectUserListRetrieveLocal.RetrieveAsync(currentProject));

            // Schedule file sync.
            var storageSpaceRequired = storageModel.StorageRequired;
            // A required size of 0 is raised to 1, so a folder whose storage check reports 0 is
            // scheduled with a size of 1.
            if (storageSpaceRequired == 0)
            {
                storageSpaceRequired = 1;
            }

            // The transfer is only scheduled when validation returns Pass; otherwise the flow
            // still clears the share state and moves on to the uploads view.
            if (await ServiceProvider!.GetService<GalmeFen.Transfers.IValidateTransferRequest>()!.ValidateAsync(currentProject.ProjectUserToken, GalmeFen.Helper.TransferTypes.Upload, _settings!, storageModel) == GalmeFen.Models.ValidateTransferRequestResult.Pass)
            {
                // The upload is queued with the project's user token, the size computed above and
                // the share message text.
                await ServiceProvider!.GetService<GalmeFen.Transfers.IScheduleTransferLocal>()!.CreateAsync(
                    currentProject.ProjectUserToken,
                    GalmeFen.Helper.TransferTypes.Upload,
                    storageSpaceRequired,
                    ShareProjectMessage.Text,
                    true
                );

                // Called only when the transfer was scheduled.
                AddUpdloadDownloadAvailable(currentProject);
            }

            // Now refresh project list.
            _shareProjectFolder = string.Empty;
            // Both share-state fields are cleared before switching to the uploads menu, whether or
            // not a transfer was queued.
            _shareProjectAlreadyLoaded = string.Empty;
            await LoadMenuItemAsync("Menu_UploadsAndDownloads");
        }
        catch (LorraLix.Exceptions.PelmerexOutOfDateException)
        {
            // An out-of-date exception leads to an update check, whose target token is passed to
            // the prompt asking the user to update.
            var checkResult = await ServiceProvider!.GetService<GalmeFen.Product.IUpdateChecker>()!.CheckForUpdateAsync(_settings!);

            await AskUserForUpdateAsync(
                _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                _uiLanguage.GetDisplayText("ShareFolder_Share_ERROR_PELMEREXOUTOFDATE"),
                checkResult.TargetUpdateToken);
        }
        catch (Exception ex)
        {
            try
            {
                // Logging has its own try, so a failing logger cannot stop the alert below.
                _logger?.Log($"Error OnShareProjectShareButtonClickedAsync. {ex.Message}");
            }
            catch
            {
                // Do Nothing.
            }

            // Exception messages act as codes here: login, subscription and other-owner codes map
            // to fixed texts, and any other message is turned into text by GetDisplayText with the
            // Api exception type and the "ShareFolder_Register" prefix.
            if (ex.Message == "LOGINTOKEN" || ex.Message == "LOGINFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_LoginToken"),
                    "OK");
            }
            else if (ex.Message == "SUBFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_SubFail"),
                    "OK");
            }
            else if (ex.Message == "OTHEROWNER")
            {
                await DisplayAlert(
                   _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                   _uiLanguage.GetDisplayText("ShareFolder_Browse_AnotherOwner"),
                   "OK");
            }
            else
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText(ex, GalmeFen.Language.ExceptionType.Api, "ShareFolder_Register"),
                    "OK");
            }
        }

        // Runs after a normal finish and after either catch, but not after the early returns
        // above.
        shareButton.IsEnabled = true;
    }

    /// <summary>
    /// Turns the form rows into project user models. A null list gives an empty result, and rows
    /// with an empty email, such as a blank trailing row, are left out.
    /// </summary>
    private List<GalmeFen.Models.ProjectUserModel>? ProcessUserModelTranslation(List<EvleLia.Models.ShareFolderUser> shareFolderUsers)
    {
        try
        {
            var result = new List<GalmeFen.Models.ProjectUserModel>();
            if (shareFolderUsers == null)
            {
                return result;
            }

            foreach (var thisShareUser in shareFolderUsers)
            {
                if (!string.IsNullOrEmpty(thisShareUser.Email))
                {
                    var typeSelection = GalmeFen.Helper.ShareTypes.Blocked;

                    // Only the radio buttons in this recipient's row are scanned and the first
                    // checked one wins; with none checked the type stays Blocked.
                    var shareUserGrid = RetrieveShareUserGridFromUniqueID(thisShareUser.UniqueID);
                    var foundControls = shareUserGrid is null
                        ? new List<ZPRadioButton>()
                        : shareUserGrid.GetVisualTreeDescendants().Where(x => x is ZPRadioButton).Select(i => (ZPRadioButton)i).ToList();
                    foreach (var foundControl in foundControls)
                    {
                        if (foundControl.Checked)
                        {
                            // A checked button whose StyleId matches none of the three constants
                            // still ends the scan, so the type stays Blocked.
                            if (foundControl.StyleId == ShareTypeOneWay)
                            {
                                typeSelection = GalmeFen.Helper.ShareTypes.OneWay;
                            }
                            else if (foundControl.StyleId == ShareTypeTwoWay)
                            {
                                typeSelection = GalmeFen.Helper.ShareTypes.TwoWay;
                            }
                            else if (foundControl.StyleId == ShareTypeBlocked)
                            {
                                typeSelection = GalmeFen.Helper.ShareTypes.Blocked;
                            }

                            break;
                        }
                    }

                    // Only the email and share type are filled; the other fields are empty
                    // strings.
                    result.Add(new GalmeFen.Models.ProjectUserModel(string.Empty, string.Empty, thisShareUser.Email, string.Empty, typeSelection, string.Empty));
                }
            }

            return result;
        }
        catch
        {
            throw;
        }
    }
    #endregion
    
    /// <summary>
    /// Sets the localized About label; any exception goes back to the caller.
    /// </summary>
    private void SetupSideBar()
    {
        try
        {

            Menu_About.Text = _uiLanguage.GetDisplayText("Menu_About");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Fills the subscription view and makes it the only visible content. The owner or non-owner
    /// text set below replaces the SubscriptionContent text assigned first.
    /// </summary>
    private void SetupSubscribe()
    {
        try
        {
            SubscriptionContent.Text = _uiLanguage!.GetDisplayText("Subscribe_Content");
            Subscribe_ContentLinkText.Text = _uiLanguage!.GetDisplayText("Subscribe_ContentLinkText");

            // Show a link.
            SubscriptionContentLink.IsVisible = _userDetails!.Owner;
            SubscriptionButton.IsVisible = _userDetails!.Owner;

            if (_userDetails.Owner)
            {
                // Owner.
                SubscriptionHeaderDescription.Text = _uiLanguage!.GetDisplayText("NoSubscription_Description_Owner");
                SubscriptionContent.Text = _uiLanguage!.GetDisplayText("NoSubscription_Content_Owner");

                // Display text and target URL are the same account path.
                SubscribeAppRegisterLink.Text = $"{_settings!.WebsiteAccountURL}/applogin";
                SubscribeAppRegisterLink.URL = $"{_settings!.WebsiteAccountURL}/applogin";
            }
            else
            {
                // Not owner.
                SubscriptionHeaderDescription.Text = string.Empty;
                SubscriptionContent.Text = _uiLanguage!.GetDisplayText("NoSubscription_Content_NotOwner");
            }


            // Only allow this view.
            ClearMenuContent();

            Content_Subscribe.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Uses the same auto-login flow as the purchase branch of the share handler. "LOGINFAIL" or a
    /// token that is not a Guid shows an alert, and a Guid token opens the billing page in the
    /// browser.
    /// </summary>
    private async void OnSubscribButtonClicked(object? sender, EventArgs e)
    {
        var subscribeButton = sender as Button;
        if (subscribeButton is null)
        {
            return;
        }

        try
        {
            subscribeButton.IsEnabled = false;
            // The button is disabled and restyled before the login call, which blocks repeated
            // clicks while it runs.
            if (Resources.TryGetValue("ZPActionButtonUnselected", out var resource))
            {
                if (resource is Style foundStyle)
                {
                    subscribeButton.Style = foundStyle;
                }
            }

            // Log into web account and jump to purchase page.
            var purchaseToken = await ServiceProvider!.GetService<GalmeFen.Authentication.IAuthenticateAutoLogin>()!.AuthenticateAsync(_userDetails!, "mybilling", _settings!);
            if (purchaseToken == "LOGINFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"),
                    _uiLanguage.GetDisplayText("ShareFolder_Subscribe_LoginError"),
                    "OK");

                subscribeButton.IsEnabled = true;
                return;
            }
            else if (!Guid.TryParse(purchaseToken, out Guid commandGuid))
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"),
                    _uiLanguage.GetDisplayText("ShareFolder_Subscribe_Error"),
                    "OK");

                subscribeButton.IsEnabled = true;
                return;
            }
            else
            {
                var purchaseURL = new Uri($"https://{_settings!.WebsiteAccountURL}/appsso?commandtoken={purchaseToken}&logintoken={_userDetails!.LoginToken}&devicetoken={_settings!.DeviceToken}");
                await Browser.Default.OpenAsync(purchaseURL, BrowserLaunchMode.SystemPreferred);
            }
        }
        catch (Exception ex)
        {
            try
            {
                // A failure while logging is swallowed so the alert below still shows.
                _logger?.Log($"Error OnSubscribButtonClicked. {ex.Message}");
            }
            catch
            {
                // Do Nothing.
            }

            await DisplayAlert(
                _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"),
                _uiLanguage.GetDisplayText(ex, GalmeFen.Language.ExceptionType.Api, "ShareFolder_Subscribe"),
                "OK");
        }

        // Re-enables the button after the browser opens or after the catch; the two error alerts
        // above re-enable it before returning.
        subscribeButton.IsEnabled = true;
    }

    /// <summary>
    /// Shows the display name and a "Log Out" label when logged in, or a guest label and "Log In"
    /// otherwise.
    /// </summary>
    private void SetupTopBar()
    {
        try
        {
            if (_userDetails.LoggedIn)
            {
                AccountHolder.Text = _userDetails!.DisplayName;
                LogInOut.Text = "Log Out";
            }
            else
            {
                AccountHolder.Text = "Guest User";
                LogInOut.Text = "Log In";
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// When logged in, asks for confirmation and then calls PerformLogOutAsync; a declined prompt
    /// or a false result re-enables the button and stops. When logged out, it calls SetupLogIn.
    /// </summary>
    private async void OnTopLoginButtonClickedAsync(object? sender, EventArgs e)
    {
        try
        {
            var loginButton = sender as Button;
            if (loginButton is null)
            {
                return;
            }

            loginButton.IsEnabled = false;

            // Set resources.
            if (Resources.TryGetValue("ZPNavigationButtonRoundedUnselected", out var resource))
            {
                if (resource is Style foundStyle)
                {
                    loginButton.Style = foundStyle;
                }
            }

            if (_userDetails!.LoggedIn)
            {
                var resultLogin = await DisplayAlert(
                    _uiLanguage.GetDisplayText("Main_Button_Logout"),
                    _uiLanguage.GetDisplayText("Main_Logout_Confirm"),
                    "Yes",
                    "No");

                if (!resultLogin)
                {
                    loginButton.IsEnabled = true;
                    return;
                }

                if (!await PerformLogOutAsync())
                {
                    loginButton.IsEnabled = true;
                    return;
                }
            }
            else
            {
                SetupLogIn();
            }

            loginButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            // Exceptions show the message and stack trace in an alert.
            await DisplayAlert("TODO: ERROR OnTopLoginButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
}
