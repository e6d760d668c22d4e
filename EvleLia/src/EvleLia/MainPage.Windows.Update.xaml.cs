/*
 * Runs the Windows self-update from the main page. It hides the normal screen, shows a preparation
 * view, downloads an .msix installer into a cache folder, hands that folder to the installer step,
 * stops internal processes and quits. If any step throws, the error is logged, the hidden parts
 * are shown again, the selected menu section (or uploads and downloads) is reloaded, and an alert
 * reports the failure.
 */
using System.IO;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Task = System.Threading.Tasks.Task;

namespace EvleLia;

public partial class MainPage : ContentPage
{

    /// <summary>
    /// The user has agreed to update: downloads the installer for the version token, starts it and
    /// quits.
    /// </summary>
    private async Task PerformPelmerexUpdate(string versionToken)
    {
        try
        {
            // Any failure below shows the main screen again, with the section that was open.
            HeaderContent.IsVisible = false;
            LogInOut.IsVisible = false;
            MainMenuList.IsVisible = false;
            ProgressBarContent.IsVisible = false;
            ProgressBarSeparator.IsVisible = false;
            ClearMenuContent();
            Content_PrepareUpdate.IsVisible = true;


            string updateDir = Path.Combine(FileSystem.Current.CacheDirectory, "Local", "FenroNia",
                "PelmerexTemp", "Update");
            string fileNameBase = "Windows";
            string extension = ".msix";

            // Creating a folder that already exists does nothing, so a repeated update reuses it.
            Directory.CreateDirectory(updateDir);
            await DownloadInstallerAsync(versionToken, updateDir, fileNameBase, extension);
            ProcessInstaller(updateDir);
            // Internal processes are stopped only after the installer step returns, so a failed
            // download leaves them running.
            StopInternalProcesses();
            Microsoft.Maui.Controls.Application.Current?.Quit();
        }
        catch (Exception ex)
        {
            try
            {
                // A logger failure is swallowed so it cannot stop the screen from being restored.
                _logger?.Log("Error PerformPelmerexUpdate. " + ex.Message);
            }
            catch
            {
                // ignored
            }

            HeaderContent.IsVisible = true;
            LogInOut.IsVisible = true;
            MainMenuList.IsVisible = true;
            ProgressBarContent.IsVisible = true;
            ProgressBarSeparator.IsVisible = true;
            await LoadMenuItemAsync(_selectedMenuObject?.StyleId ?? "Menu_UploadsAndDownloads", _selectedMenuObject);
            ToggleAllUploadDownloadButtons(true);
            await DisplayAlert(_uiLanguage.GetDisplayText("AboutUs_Update_Title"), _uiLanguage.GetDisplayText("Update_Update_Fail"), "OK");
        }
    }
}
