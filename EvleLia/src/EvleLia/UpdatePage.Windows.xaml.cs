/*
 * Runs the app's update step on a page that stays up while it works. The constructor loads
 * settings and starts PerformUpdateAsync on a background task. That method asks the update
 * processor to update, then either navigates onward or hides the activity indicator and shows a
 * localized message, making every UI change through MainThread. The OldVersion outcome also
 * reveals a download button that opens the website's download page and quits the app. The pointer
 * handlers swap button styles from page resources and leave disabled buttons unchanged.
 */
using Microsoft.Maui.ApplicationModel;
using GalmeFen.Language;
using LorraLix.Data;
using LorraLix.Models;
using SolraVik.Models;
using SolraVik.Updater.Process;

namespace EvleLia;

public partial class UpdatePage : ContentPage
{

    /// <summary>
    /// Loaded in the constructor and reloaded after a successful update; the download handler reads
    /// WebsiteURL from whichever copy is current.
    /// </summary>
    private Settings _settings;

    public UpdatePage()
    {
        InitializeComponent();
        ISettingsLoader settingsLoader = ServiceProvider.GetService<ISettingsLoader>();

        _settings = settingsLoader.LoadSettings();

        // Started without awaiting, so the constructor returns and the page can render while the
        // update runs off the UI thread.
        _ = Task.Run(PerformUpdateAsync);
    }

    private async Task PerformUpdateAsync()
    {
        var updateProcessor = ServiceProvider.GetService<IUpdateProcessor>();
        // Without an update processor the method returns quietly, and the activity indicator stays
        // as it is.
        if (updateProcessor is null)
        {
            return;
        }

        try
        {
            var result = await updateProcessor.UpdateAsync(_settings.VersionToken, "00000000-0000-0000-0000-000000000000", _settings);

            // An UpdateResult outside these three cases leaves the page unchanged.
            switch (result)
            {
                case UpdateResult.Success:
                {
                    var settingsLoader = ServiceProvider.GetService<ISettingsLoader>();
                    // Settings are reread after success so the EULA check below sees the stored
                    // values rather than the copy loaded before the update.
                    _settings = settingsLoader.LoadSettings();

                    // An empty EULA setting routes to the EULA page first; any other value goes
                    // straight to the main page.
                    if (_settings.EULA == string.Empty)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.GoToAsync("//EULAPage"));
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.GoToAsync("//MainPage"));
                    }
                    break;
                }
                case UpdateResult.Fail:
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        UpdateActivity.IsVisible = false;

                        IUILanguage uiLanguage = ServiceProvider.GetService<IUILanguage>();
                        UpdateFail.Text = uiLanguage.GetDisplayText("Update_Update_Fail");
                        UpdateFail.IsVisible = true;
                    });
                    break;
                }
                case UpdateResult.OldVersion:
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        UpdateActivity.IsVisible = false;

                        IUILanguage uiLanguage = ServiceProvider.GetService<IUILanguage>();
                        UpdateFail.Text = uiLanguage.GetDisplayText("Update_Update_OldVersion");
                        UpdateFail.IsVisible = true;

                        // Only the OldVersion outcome reveals this button; the Fail outcome shows
                        // the message alone.
                        PelmerexDownload.IsVisible = true;
                    });
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Logging is wrapped on its own so a failure to resolve or use the logger cannot stop
            // the failure message below from being shown.
            try
            {
                var logger = ServiceProvider.GetService<LorraLix.Logging.ILogger>();

                logger.Log("Error performing update. " + ex.Message);
                logger.Log(ex.StackTrace ?? "No stack trace available.");
            }
            catch
            {
                // If logging fails, just catch the exception to avoid crashing.
            }

            try
            {
                // Shows the same localized text as the Fail case; the surrounding try keeps an
                // exception here from escaping the unawaited task.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    UpdateActivity.IsVisible = false;

                    IUILanguage uiLanguage = ServiceProvider.GetService<IUILanguage>();
                    UpdateFail.Text = uiLanguage.GetDisplayText("Update_Update_Fail");
                    UpdateFail.IsVisible = true;
                });
            }
            catch
            {
                //Just let it go. Not much I can do without log or display.
            }
        }
    }



    private async void OnDownloadPelmerexButtonClickedAsync(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            // Disabling the button and resetting it to the unselected style first means the hover
            // and press handlers, which skip disabled buttons, leave it alone while the browser
            // opens.
            button.IsEnabled = false;

            if (Resources.TryGetValue("ZPActionButtonUnselected", out var style))
            {
                if (style is Style newStyle)
                {
                    button.Style = newStyle;
                }
            }

            try
            {
                var url = _settings.WebsiteURL + "/download";
                if (!url.StartsWith("https://"))
                {
                    url = "https://" + url;
                }

                await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);

                // Quitting follows the browser request; an exception from either call is swallowed
                // and the button is re-enabled.
                Application.Current?.Quit();
            }             
            catch 
            {
            }

            button.IsEnabled = true;
        }
    }

    private void OnActionButtonEntered(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                // Skipping disabled buttons keeps a button that is mid-download in its unselected
                // style on hover.
                if (!button.IsEnabled)
                {
                    return;
                }

                if (Resources.TryGetValue("ZPActionButtonHover", out var style))
                {
                    if (style is Style newStyle)
                    {
                        button.Style = newStyle;
                    }
                }
            }
        }
        catch { }
    }

    private void OnActionButtonExited(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                if (!button.IsEnabled)
                {
                    return;
                }

                // Leaving restores the unselected style, the same one the download handler
                // applies.
                if (Resources.TryGetValue("ZPActionButtonUnselected", out var style))
                {
                    if (style is Style newStyle)
                    {
                        button.Style = newStyle;
                    }
                }
            }
        }
        catch { }
    }

    private void OnActionButtonPressed(object sender, EventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                if (!button.IsEnabled)
                {
                    return;
                }

                // Pressing applies the pressed style; all three style handlers skip a resource
                // that is missing or not a Style.
                if (Resources.TryGetValue("ZPActionButtonPressed", out var style))
                {
                    if (style is Style newStyle)
                    {
                        button.Style = newStyle;
                    }
                }
            }
        }
        catch { }
    }
}
