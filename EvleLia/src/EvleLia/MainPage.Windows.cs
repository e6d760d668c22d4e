/*
 * Builds the main page and drives its panels. It loads the settings, the user and the local
 * projects, starts the background processing, and stops it again when the page is unloaded. It
 * also handles the About, Attach project and Log in panels, the popup overlay, radio groups and
 * menu hover styling. Each Setup method calls ClearMenuContent and then makes one Content_ stack
 * visible. The click handlers follow one pattern: disable the button and give it the unselected
 * action style, run checks that each show an alert and return early, and re-enable the button at
 * the end. Services come from the shared service provider.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using GalmeFen.Helper;
using GalmeFen.Language;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.User;
using ZenvoLix.Transfer.Models;
using LorraLix.Exceptions;
using LorraLix.Logging;
using GalroRel;
using GalroRel.Models;
namespace EvleLia
{
    public partial class MainPage
    {
        /// <summary>
        /// Makes the clicked button the only checked one among the ZPRadioButtons in Content that
        /// share its RadioID. The descendants are copied with ToList before any of them is changed,
        /// so the loop works on a fixed snapshot while styles and Checked values change. If the
        /// clicked button was already checked, the loop unchecks it and the last step checks it
        /// again, so clicking it twice leaves it checked. If a style resource is missing, the style
        /// stays as it was, but Checked is still set.
        /// </summary>
        private void ProcessRadioWithTextClicked(ZPRadioButton clickedButton)
        {
            try
            {
                // Uncheck the ZPRadioWithText items of the clicked one's group (its RadioID); the
                // share rows' radio buttons keep their state.
                foreach (ZPRadioButton thisButton in Content.GetVisualTreeDescendants().Where(b => b is ZPRadioButton).Select(i => (ZPRadioButton)i).ToList())
                {
                    // Only buttons that are checked and in the same group are touched. For
                    // example, with groups 1 and 2 and a click on a group 1 button, any checked
                    // group 2 buttons keep their style and state.
                    if (thisButton.Checked && thisButton.RadioID == clickedButton.RadioID)
                    {
                        // The resource applied here is the unselected style, whatever the local
                        // variable is called.
                        if (Resources.TryGetValue("ZPCheckboxWithTextUnselected", out object? checkboxWithTextSelectedResource))
                        {
                            if (checkboxWithTextSelectedResource is Style checkboxWithTextSelectedStyle)
                            { thisButton.Style = checkboxWithTextSelectedStyle; }
                        }

                        thisButton.Checked = false;
                    }
                }

                // Check the one that was just clicked.
                if (Resources.TryGetValue("ZPCheckboxWithTextSelected", out object? checkboxWithTextResource))
                {
                    if (checkboxWithTextResource is Style checkboxWithTextStyle)
                    { clickedButton.Style = checkboxWithTextStyle; }
                }
                clickedButton.Checked = true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Shows the overlay made of named elements in the page. Each name must exist with the cast
        /// type: a missing name throws when its first property is set, and a different type throws
        /// at the cast. A null buttonOne keeps the first button's current text. The second button
        /// is only made visible when buttonTwo is given; otherwise it keeps its earlier visibility,
        /// which OnPopUpPointerClick resets to hidden.
        /// </summary>
        private void PopUpWindow(string message, string buttonOne = "OK", string buttonTwo = null)
        {
            Label popUpBackgroundLabel = (Label)FindByName("PopUpBckGrnd");
            Label popUpShadowLabel = (Label)FindByName("PopUpShadow");
            Label popUpContentLabel = (Label)FindByName("PopUpContent");
            Button popUpOneButton = (Button)FindByName("PopUpOneButton");
            Button popUpTwoButton = (Button)FindByName("PopUpTwoButton");
            HorizontalStackLayout panel = (HorizontalStackLayout)FindByName("ButtonPanel");

            // Set the message content.
            popUpContentLabel.Text = message;

            // Make Visible the darkened background and popup.
            popUpBackgroundLabel.IsVisible = true;
            popUpShadowLabel.IsVisible = true;
            popUpContentLabel.IsVisible = true;

            // Set the buttons.
            if (buttonOne != null)
            {
                popUpOneButton.Text = buttonOne;
            }

            if (buttonTwo != null)
            {
                popUpTwoButton.Text = buttonTwo;
                popUpTwoButton.IsVisible = true;
            }

            // The first button and the panel are shown on every call, so the popup always has at
            // least one button to dismiss it.
            popUpOneButton.IsVisible = true;
            panel.IsVisible = true;
        }
        /// <summary>
        /// Hides every overlay element whichever element raised the event, so one handler closes
        /// the popup from either button. Hiding the second button here means a later single-button
        /// popup does not show a stale second button.
        /// </summary>
        private void OnPopUpPointerClick(object? sender, EventArgs e)
        {
            Label popUpBackgroundLabel = (Label)FindByName("PopUpBckGrnd");
            Label popUpShadowLabel = (Label)FindByName("PopUpShadow");
            Label popUpContentLabel = (Label)FindByName("PopUpContent");
            Button popUpOneButton = (Button)FindByName("PopUpOneButton");
            Button popUpTwoButton = (Button)FindByName("PopUpTwoButton");
            HorizontalStackLayout panel = (HorizontalStackLayout)FindByName("ButtonPanel");

            popUpBackgroundLabel.IsVisible = false;
            popUpShadowLabel.IsVisible = false;
            popUpContentLabel.IsVisible = false;
            popUpOneButton.IsVisible = false;
            popUpTwoButton.IsVisible = false;
            panel.IsVisible = false;
        }
        // Projects.
        public ObservableCollection<ProjectModel> ProjectData { get; set; } = [];
        /// <summary>
        /// Set to false by StopInternalProcesses before the transfer progress and the work
        /// controller events are disposed.
        /// </summary>
        private bool _doProcess = true;
        // Menu Items.
        private string _intialMenuToLoad = "Menu_UploadsAndDownloads";        
        // Project Summary Items.
        public ObservableCollection<ProjectUserUsageModel> ProjectSummaryUserUsage { get; set; } = [];
        /// <summary>
        /// Filled for the project shown in the manage-project summary.
        /// </summary>
        public ObservableCollection<ProjectUserModel> ProjectSummaryUsers { get; set; } = [];
        // Share Project.
        private string _shareProjectAlreadyLoaded = string.Empty;
        private string _shareProjectFolder = string.Empty;
        /// <summary>
        /// Rows of the share panel; each row carries the three share-type radio buttons named
        /// below.
        /// </summary>
        public ObservableCollectionExtended<ShareFolderUser> ShareUsers { get; set; } = [];
        // Upload Download.
        private readonly TransferStatusModel DefaultProgressDisplay = new("", "No Upload Or Download Running", TransferTypes.Upload, 0, 0, 0, "No Activity", 0, 0, "No Activity", false);
        public ObservableCollectionExtended<UploadDownloadModel> UploadDownloadAvailable { get; set; } = [];
        public ObservableCollection<TransferItemModel> UploadItems { get; set; } = [];
        public ObservableCollection<TransferItemModel> DownloadItems { get; set; } = [];
        // Threads.
        readonly ConcurrentQueue<FileTransferStatusArgs> _transferEventQueue = new();
        /// <summary>
        /// ConcurrentQueue lets one thread enqueue and another dequeue without extra locking, so
        /// events raised off the UI thread can be held here for the matching processing thread.
        /// </summary>
        readonly ConcurrentQueue<UploadDownloadEventArgs> _uploadDownloadEventQueue = new();
        readonly ConcurrentQueue<ProjectUserEventArgs> _projectUserEventQueue = new();
        readonly ConcurrentQueue<FullCheckEventArgs> _fullCheckEventQueue = new();
        readonly ConcurrentQueue<RealtimeDataEventArgs> _realtimeEventQueue = new();
        // Each pause between passes of a thread is ProcessingSleepSteps steps of ProcessingSleepSteps ms.
        private const int ProcessingSleepSteps = 10;
        /// <summary>
        /// One thread per queue above, plus one for transfer progress.
        /// </summary>
        private Thread _transferProgressThread;
        private Thread _transferEventProcessThread;
        private Thread _uploadDownloadEventProcessThread;
        private Thread _projectUserEventProcessThread;
        private Thread _fullCheckEventProcessThread;
        private Thread _realtimeEventProcessThread;
        // Services, settings and user.
        private IServiceProvider ServiceProvider => EvleLia.ServiceProvider.Current;
        private IUILanguage _uiLanguage;
        private IWorkController _workController;
        /// <summary>
        /// Loaded once in the constructor and again in StartInternalProcesses. The update, About,
        /// login and attach code all read it.
        /// </summary>
        private LorraLix.Models.Settings _settings;
        private UserModel _userDetails;
        // Menu Items.
        private Button _selectedMenuObject;
        /// <summary>
        /// Kept apart from _selectedMenuObject so that OnMenuPointerEntered can restore the pressed
        /// style rather than the hover style.
        /// </summary>
        private Button _pressedMenuObject;
        // Summaries.
        private ProjectModel _manageProjectSummaryProject;
        private ProjectModel _upDownSummaryProject;
        // Running transfer.
        private UploadDownloadModel _runningTransfer;
        /// <summary>
        /// Marks that a transfer is being prepared; it pairs with _runningTransfer.
        /// </summary>
        private bool _settingUpTransfer;
        // Share types: the names of the radio buttons in each row of UserRowTemplate.
        private const string ShareTypeOneWay = "ShareTypeOneWay";
        private const string ShareTypeTwoWay = "ShareTypeTwoWay";
        private const string ShareTypeBlocked = "ShareTypeBlocked";
        /// <summary>
        /// Main Page.
        /// </summary>
        public MainPage()
        {
            // Must run first: the named elements used below exist only after InitializeComponent.
            InitializeComponent();        

            // The lists' rows are built in code.
            UploadsAndDownloadsCollection.ItemTemplate = new DataTemplate(LoadUploadDownloadRowTemplate);
            // The download list uses a template built once, while uploads and project rows use
            // DataTemplate factories that are called for each row.
            UploadItemsCollection.ItemTemplate = new DataTemplate(LoadUploadItemTemplate);
            DownloadItemsCollection.ItemTemplate = CreateTransferItemTemplate();
            AllProjectsGrid.ItemTemplate = new DataTemplate(LoadManageProjectRowTemplate);
            ProjectUserUsageCollection.ItemTemplate = CreateUserUsageTemplate();
            ProjectUsersCollection.ItemTemplate = CreateProjectUserSummaryTemplate();

            // Initial Services.
            _uiLanguage = ServiceProvider.GetService<IUILanguage>();
            _workController = ServiceProvider.GetService<IWorkController>();
            // Created before the Unloaded hook and the background work so that later error paths
            // have a logger to write to.
            _logger = new EventLogger("UAT");

            // Unloading the page stops the threads and disposes the work controller and the
            // listeners.
            Unloaded += (sender, eventArgs) => { StopInternalProcesses(); };

            // Load the bindings.
            BindingContext = this;

            // Load the settings.
            LorraLix.Data.ISettingsLoader settingsLoader = ServiceProvider.GetService<LorraLix.Data.ISettingsLoader>();
            // Settings must be loaded here because the update check below reads
            // _settings.TempFolderPath from another thread.
            _settings = settingsLoader.LoadSettings();

            // Load User Details.
            IRetrieveUser retrieveUser = ServiceProvider.GetService<IRetrieveUser>();
            _userDetails = retrieveUser.RetrieveUserData();

            // UI.
            SetupTopBar();
            SetupSideBar();

            // Start the main processes.
            StartInternalProcesses();

            // Show the navigation items.
            if (ProjectData.Count == 0)
            {
                // With no local projects, the page opens on sharing instead of uploads and
                // downloads. RefreshAllPagesAsync later reloads whichever of the two was chosen.
                _intialMenuToLoad = "Menu_ShareProject";
            }
            // A constructor cannot await, so the menu load starts and the constructor carries on
            // without waiting for it.
            LoadMenuItemAsync(_intialMenuToLoad);

            // Check For Updates.
            IUpdateChecker updater = ServiceProvider.GetService<IUpdateChecker>();
            // Runs the update check on a thread-pool thread so it cannot hold up the page's
            // construction. Its exceptions stay in the returned task, which is not observed here.
            Task.Run(() => { return CheckForUpdateOnStart(updater); });           
        }
        /// <summary>
        /// Loads, sets up and starts the main processes.
        /// </summary>
        private void StartInternalProcesses()
        {
            // Exceptions are rethrown unchanged, so a failing setup step stops the remaining steps
            // and reaches the constructor.
            try
            {
                // Start the settings.
                LorraLix.Data.ISettingsLoader settingsLoader = ServiceProvider.GetService<LorraLix.Data.ISettingsLoader>();
                _settings = settingsLoader.LoadSettings();

                SetupProjectData();                

                SetupTransferProgress();
                SetupProtocolListener();

                // Setup/Start the Work Controller.
                SetupWorkControllerEvents();
                // The event handlers are attached before Setup is called, so events raised during
                // setup reach the page's queues.
                _workController?.Setup(_settings);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Cancel any internal process that are still processing.
        /// </summary>
        private void StopInternalProcesses()
        {
            try
            {
                // This is cleared first, so processing loops see the stop before their resources
                // are disposed.
                _doProcess = false;

                DisposeTransferProgress();
                DisposeWorkControllerEvents();

                // Disposed after its events are detached, so no handler runs on a disposed
                // controller.
                _workController?.Dispose();

                DisposeProtocolListener();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Retrieve to local project data.
        /// </summary>
        private void SetupProjectData()
        {
            // Returns quietly when no local project service is registered, which leaves
            // ProjectData empty. The constructor then opens the share menu.
            try
            {
                IProjectListRetrieveLocal? localProjectRetrieval = ServiceProvider.GetService<IProjectListRetrieveLocal>();
                if (localProjectRetrieval is null)
                { return; }
                var models = localProjectRetrieval.GetProjects();
                foreach (ProjectModel model in models)
                {
                    ProjectData.Add(model);

                    // Update the available upload/download progress panel.
                    if ((model.UploadAmount > 0) || (model.DownloadAmount > 0) || model.LastTransferCriticalError)
                    {
                        AddUpdloadDownloadAvailable(model);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        private void ProcessTrayInteractionWindows()
        {

        }
        /// <summary>
        /// Reload the pages contents to force the page translations.
        /// </summary>
        /// <returns></returns>
        private async Task RefreshAllPagesAsync()
        {
            // Errors are logged and swallowed, so a failed refresh leaves the page as it was and
            // does not crash the caller.
            try
            {

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Selects stacks whose exact runtime type is VerticalStackLayout (subclasses
                    // are excluded) and whose StyleId starts with "Content_". Null StyleIds are
                    // filtered out before StartsWith is called.
                    List<VerticalStackLayout> displayedContentStacks = Content.GetVisualTreeDescendants().Where(x => x.GetType() == typeof(VerticalStackLayout)).Where(b => ((VerticalStackLayout)b).StyleId is not null && ((VerticalStackLayout)b).StyleId.StartsWith("Content_")).Select(i => (VerticalStackLayout)i).ToList();
                    foreach (var thisContentPage in displayedContentStacks)
                    {
                        // Each content stack is shown for ProcessingSleepSteps ms and then hidden
                        // again, which makes it render once with the current translations. With
                        // five stacks this takes about 50 ms on the main thread.
                        thisContentPage.IsVisible = true;
                        await Task.Delay(ProcessingSleepSteps);
                        thisContentPage.IsVisible = false;
                    }

                    // Restart the current menu item.
                    await LoadMenuItemAsync(_intialMenuToLoad);
                });                
            }
            catch (Exception ex)
            {
                try { _logger?.Log("ERROR: RefreshAllPagesAsync: " + ex.Message + Environment.NewLine + ex.StackTrace); }
                catch { }
            }
        }
        /// <summary>
        /// Checks for an update on startup.
        /// </summary>
        /// <param name="updateChecker"></param>
        /// <returns></returns>
        private async Task CheckForUpdateOnStart(IUpdateChecker updateChecker)
        {
            // Clear the update folder first in case a update failed last time and the files are possibly corrupt.
            string updateFolder = Path.Combine(_settings.TempFolderPath, "Update");
            // The recursive delete removes everything under TempFolderPath/Update before the check
            // runs, so no leftover files from an earlier run remain.
            if (Directory.Exists(updateFolder))
            { Directory.Delete(updateFolder, true); }

            var updateCheck = await updateChecker.CheckForUpdateAsync(_settings);
            if (updateCheck.UpdateRequired)
            {
                // The prompt must run on the main thread because this method runs inside Task.Run.
                // The 2000 ms delay gives the page time to appear before the question is shown.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Task.Delay(2000);
                    await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("AboutUs_Update_Title"), _uiLanguage.GetDisplayText("AboutUs_Update_Available"), updateCheck.TargetUpdateToken);
                });
            }           
        }
        /// <summary>
        /// The user has requested the about us page.
        /// </summary>
        private void SetupAbout()
        {
            try
            {
                About_Title.Text = _uiLanguage.GetDisplayText("About_Title");
                About_Content.Text = _uiLanguage.GetDisplayText("AboutUs_About");
                About_Copyright.Text = _uiLanguage.GetDisplayText("AboutUs_Copyright");
                About_DeviceID.Text = _settings.DeviceToken;
                // The version is shown as the number followed by the token in brackets; for
                // example, "2.1" and "ab12" give "2.1 (ab12)".
                About_Version.Text = _settings.VersionNo + " (" + _settings.VersionToken + ")";
                PelmerexWebsite.Text = _uiLanguage.GetDisplayText("About_Button_Website");

                // Other panels are cleared before this one is made visible, so only the About
                // content shows.
                ClearMenuContent();
                Content_About.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Visit the website.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnWebsiteButtonClickedAsync(object? sender, EventArgs e)
        {
            // async void is required for an event handler. A sender that is not a Button ends the
            // handler before anything is changed.
            Button? websiteButton = sender as Button;
            if (websiteButton is null) { return; }

            try
            {
                websiteButton.IsEnabled = false;
                if (Resources.TryGetValue("ZPActionButtonUnselected", out object? roundRectButtonResource))
                {
                    if (roundRectButtonResource is Style roundRectButtonStyle)
                    { websiteButton.Style = roundRectButtonStyle; }
                }

                string urlToOpen = _settings.WebsiteURL;
                if (!urlToOpen.StartsWith("https://"))
                { urlToOpen = "https://" + urlToOpen; }

                // Opens in the system's preferred browser. Failures are only logged, and the
                // button is still re-enabled below.
                await Browser.Default.OpenAsync(urlToOpen, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                try
                { 
                    if (_logger is not null)
                    { _logger.Log("Error OnWebsiteButtonClickedAsync. " + ex.Message); }
                }
                catch (Exception) { }
            }

            // Sits outside the try block so the button is re-enabled after both success and a
            // logged error.
            websiteButton.IsEnabled = true;
        }
        /// <summary>
        /// Check for updates.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnCheckForUpdatesButtonClickedAsync(object? sender, EventArgs e)
        {
            Button? checkButton = sender as Button;
            if (checkButton is null) { return; }

            try
            {
                checkButton.IsEnabled = false;
                if (Resources.TryGetValue("ZPActionButtonUnselected", out object? roundRectButtonResource))
                {
                    if (roundRectButtonResource is Style roundRectButtonStyle)
                    { checkButton.Style = roundRectButtonStyle; }
                }

                // The service is fetched on each click rather than kept in a field.
                IUpdateChecker updateChecker = ServiceProvider.GetService<IUpdateChecker>();
                var updateCheck = await updateChecker.CheckForUpdateAsync(_settings);
                if (updateCheck.UpdateRequired)
                {
                    await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("AboutUs_Update_Title"), _uiLanguage.GetDisplayText("AboutUs_Update_Available"), updateCheck.TargetUpdateToken);
                }
                else
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("AboutUs_Update_Title"), _uiLanguage.GetDisplayText("AboutUs_Update_UpToDate"), "OK");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (_logger is not null)
                    { _logger.Log("Error OnCheckForUpdatesButtonClickedAsync. " + ex.Message); }
                }
                catch (Exception) { }

                // The alert text is derived from the exception by the language service under the
                // "AboutUs_Update" key family.
                await DisplayAlert(_uiLanguage.GetDisplayText("AboutUs_Update_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.Api, "AboutUs_Update"), "OK");
            }

            checkButton.IsEnabled = true;
        }
        /// <summary>
        /// Prepare and display attach project.
        /// </summary>
        private void SetupAttachProject()
        {
            try
            {
                ClearMenuContent();
                // Clears any token left from an earlier visit so a stale token is not submitted.
                AccessToken.Text = "";
                Content_AttachProject.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Attach the project.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnAttachProjectClickedAsync(object? sender, EventArgs e)
        {
            Button? attachProjectButton = sender as Button;
            if (attachProjectButton is null) { return; }

            try
            {
                attachProjectButton.IsEnabled = false;
                if (Resources.TryGetValue("ZPActionButtonUnselected", out object? roundRectButtonResource))
                {
                    if (roundRectButtonResource is Style roundRectButtonStyle)
                    { attachProjectButton.Style = roundRectButtonStyle; }
                }

                // Each early return re-enables the button itself, because the re-enable at the end
                // of the method is skipped by return.
                if (string.IsNullOrEmpty(AccessToken.Text))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Attach_Attach_NoToken"), "OK");
                    attachProjectButton.IsEnabled = true;
                    return;
                }

                IFolderPicker folderPicker = ServiceProvider.GetService<IFolderPicker>();
                string pickedFolder = await folderPicker.PickFolderAsync();
                if (string.IsNullOrEmpty(pickedFolder))
                {
                    attachProjectButton.IsEnabled = true;
                    return;
                }

                // Check Already In Use.
                IProjectCheckFolderInUseLocal inUseChecker = ServiceProvider.GetService<IProjectCheckFolderInUseLocal>();
                // A folder that is already in use by a local project is refused before anything is
                // sent to the server.
                if(inUseChecker.FolderInUse(pickedFolder))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Main_FolderSet_InUse"), "OK");
                    attachProjectButton.IsEnabled = true;
                    return;
                }

                // Check Folder Spaces.
                if (CheckFolderSpaces(pickedFolder))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"), "OK");
                    attachProjectButton.IsEnabled = true;
                    return;
                }

                // Register the folder and add to local list.
                IProjectCreate registerProject = ServiceProvider.GetService<IProjectCreate>();
                ProjectModel registerModel = await registerProject.RegisterUserAsync(AccessToken.Text, pickedFolder, _settings);
                // A null model or an empty ProjectUserToken counts as an invalid token, and
                // nothing is added to ProjectData.
                if(registerModel is null || string.IsNullOrEmpty(registerModel.ProjectUserToken))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                    attachProjectButton.IsEnabled = true;
                    return;
                }

                // Add To List.
                ProjectData.Add(registerModel);

                // Go back to upload/download.
                await LoadMenuItemAsync("Menu_UploadsAndDownloads");
            }
            catch (LorraLix.Exceptions.PelmerexOutOfDateException)
            {
                // The update check is repeated only to get the target update token that the prompt
                // needs.
                var updateCheck = await ServiceProvider.GetService<IUpdateChecker>().CheckForUpdateAsync(_settings);
                await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Main_Register_ERROR_PELMEREXOUTOFDATE"), updateCheck.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                try
                {
                    if (_logger is not null)
                    { _logger.Log("Error OnAttachProjectClickedAsync. " + ex.Message + Environment.NewLine + ex.StackTrace); }
                }
                catch (Exception) { }

                // An exception whose message is exactly "INVALID" gets the invalid-token text; any
                // other exception gets translated text from the language service.
                if (ex.Message == "INVALID")
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                }
                else
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.Api, "Main_Register"), "OK");
                }
            }

            attachProjectButton.IsEnabled = true;
        }
        /// <summary>
        /// Prepare and display the login page.
        /// </summary>
        private void SetupLogIn()
        {
            try
            {
                Login_Description.Text = _uiLanguage.GetDisplayText("Login_Description");
                Login_Content.Text = _uiLanguage.GetDisplayText("Login_Content");
                Login_ContentLinkText.Text = _uiLanguage.GetDisplayText("Login_ContentLinkText");
                // The register link shows its URL as its own text. The forgot-password link only
                // gets a URL, so its text comes from elsewhere.
                LogInAppRegisterLink.Text = _settings.WebsiteAccountURL + "/appregister";
                LogInAppRegisterLink.URL = _settings.WebsiteAccountURL + "/appregister";
                LogInForgotPasswordLink.URL = _settings.WebsiteAccountURL + "/forgottenpassword";

                // The credentials from an earlier attempt are cleared each time the panel opens.
                Login_Email.Text = string.Empty;
                Login_Password.Text = string.Empty;

                ClearMenuContent();
                Content_Login.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Click to log in.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnLoginButtonClickedAsync(object? sender, EventArgs e)
        {
            Button? loginButton = sender as Button;
            if (loginButton is null) { return; }

            try
            {
                loginButton.IsEnabled = false;
                if (Resources.TryGetValue("ZPActionButtonUnselected", out object? roundRectButtonResource))
                {
                    if (roundRectButtonResource is Style roundRectButtonStyle)
                    { loginButton.Style = roundRectButtonStyle; }
                }

                if (string.IsNullOrEmpty(Login_Email.Text) || string.IsNullOrEmpty(Login_Password.Text))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"), _uiLanguage.GetDisplayText("LogIn_LogIn_NoDetails"), "OK");
                    loginButton.IsEnabled = true;
                    return;
                }

                ILoginUser iLoginUser = ServiceProvider.GetService<ILoginUser>();
                // Without a login service, the handler re-enables the button and returns without
                // showing an alert.
                if (iLoginUser is null)
                {
                    loginButton.IsEnabled = true;
                    return;
                }

                // A false result means the server rejected the details, and an alert is shown.
                // Exceptions go to the catch blocks below.
                if(!(await iLoginUser.LogInAsync(Login_Email.Text, Login_Password.Text, _settings)))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"), _uiLanguage.GetDisplayText("Login_Login_Incorrect"), "OK");
                    loginButton.IsEnabled = true;
                    return;
                }

                // Load User Details.
                IRetrieveUser iRetrieveUser = ServiceProvider.GetService<IRetrieveUser>();
                _userDetails = await iRetrieveUser.RetrieveUserDataAsync();
                // Marks each local project whose ProjectUserToken is in the user's owned list.
                // Tokens with no local project are ignored, and Owner is only ever set to true
                // here, never cleared.
                foreach (var ownedProject in _userDetails.OwnedProjects)
                {
                    ProjectModel existingModel = ProjectData.FirstOrDefault(item => item.ProjectUserToken == ownedProject);
                    if (existingModel is not null)
                    { existingModel.Owner = true; }
                }

                Login_Email.Text = string.Empty;
                Login_Password.Text = string.Empty;

                // The top bar and side bar are rebuilt so they reflect the logged-in user.
                SetupTopBar();
                SetupSideBar();

                // Reopens the menu that was selected before login, identified by its StyleId, or
                // the uploads menu when nothing was selected.
                if (_selectedMenuObject is null)
                {
                    await LoadMenuItemAsync("Menu_UploadsAndDownloads");
                }
                else
                {
                    await LoadMenuItemAsync(_selectedMenuObject.StyleId);
                }
            }
            catch (LorraLix.Exceptions.PelmerexOutOfDateException)
            {
                var updateCheck = await ServiceProvider.GetService<IUpdateChecker>().CheckForUpdateAsync(_settings);
                await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_Button_Login"), _uiLanguage.GetDisplayText("Login_Login_ERROR_PELMEREXOUTOFDATE"), updateCheck.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                try
                {
                    if (_logger is not null)
                    { _logger.Log("Error OnLoginButtonClickedAsync. " + ex.Message); }
                }
                catch (Exception) { }

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"), _uiLanguage.GetDisplayText(ex, ExceptionType.Api, "Login_Login"), "OK");
            }


            loginButton.IsEnabled = true;
        }
        /// <summary>
        /// Mouse has hoved over a menu item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuPointerEntered(object? sender, PointerEventArgs e)
        {
            try
            {
                var thisMenuItem = sender as Button;
                if (thisMenuItem is null) { return; }
                // The selected item keeps its selected style while hovered.
                if (thisMenuItem == _selectedMenuObject) { return; } // Don't change the style for the currently selected item.

                // Check the existing pressed object.
                if (thisMenuItem == _pressedMenuObject)
                {
                    // Reinstate pressed style.
                    if (Resources.TryGetValue("ZPMenuButtonPressed", out object? pressedResource))
                    {
                        if (pressedResource is Style pressedStyle)
                        { thisMenuItem.Style = pressedStyle; }
                    }
                }
                else
                {
                    // Change the hover style.
                    if (Resources.TryGetValue("ZPMenuButtonHover", out object? hoverResource))
                    {
                        if (hoverResource is Style hoverStyle)
                        { thisMenuItem.Style = hoverStyle; }
                    }
                }
            }
            catch (Exception ex)
            {
                // DisplayAlert is not awaited, so the handler returns while the alert with the
                // message and stack trace is still shown.
                DisplayAlert("TODO: ERROR OnMenuPointerExited", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
            }
        }
    }
}
