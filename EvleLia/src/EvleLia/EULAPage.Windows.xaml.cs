/*
 * Displays an end-user licence agreement, read as HTML from a file under the local application
 * data folder, in a web view and handles the page's buttons. Accepting records agreement through
 * an IEULA service before navigating to the main page, while declining quits the application.
 * Pointer handlers swap enabled buttons between hover, unselected and pressed styles looked up in
 * the page resources.
 */
using System.Text.Json;
using LorraLix.Data;
using LorraLix.Models;

namespace EvleLia;

public partial class EULAPage : ContentPage
{
    public EULAPage()
    {
        InitializeComponent();

        var settingsLoader = ServiceProvider.GetService<ISettingsLoader>();

        var settings = settingsLoader.LoadSettings();

        // The folder name joins "Pelmerex" and the build type, so each build type reads its own
        // eula.html.
        var path = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "FenroNia", "Resources"),"eula.html");

        try
        {
            // A missing file is skipped without error and no HTML is assigned to the web view.
            if (File.Exists(path))
            {
                using (var reader = File.OpenText(path))
                {
                    var content = reader.ReadToEnd();
                    this.webviewsource.Html = content;
                }
            }
        }
        catch
        {
            throw;
        }

    }

    private async void OnEULAAcceptClick(object sender, EventArgs e)
    {
        var eula = ServiceProvider.GetService<GalmeFen.Product.IEULA>();

        // Navigation waits for AgreeAsync to finish, so a failing agreement call stops the move to
        // the main page.
        await eula.AgreeAsync();

        await Shell.Current.GoToAsync("//MainPage");

    }
    private void OnEULANotAcceptClick(object sender, EventArgs e)
    {
        // Quit is skipped when there is no current application.
        Application.Current?.Quit();
    }

    private void OnActionButtonEntered(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is not Button button) return;
            // Disabled buttons keep their style, so hovering never makes them look active, and a
            // missing or non-Style resource is likewise ignored.
            if (!button.IsEnabled) return;

            if (Resources.TryGetValue("ZPActionButtonHover", out var styleObject))
            {
                if (styleObject is Style style)
                    button.Style = style;
            }
        }
        catch
        {
        }
    }

    private void OnActionButtonExited(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is not Button button) return;
            if (!button.IsEnabled) return;

            if (Resources.TryGetValue("ZPActionButtonUnselected", out var styleObject))
            {
                if (styleObject is Style style)
                    button.Style = style;
            }
        }
        catch
        {
        }
    }
    private void OnActionButtonPressed(object sender, EventArgs e)
    {
        try
        {
            if (sender is not Button button) return;
            if (!button.IsEnabled) return;
            if (Resources.TryGetValue("ZPActionButtonPressed", out var styleObject))
            {
                if (styleObject is Style style)
                    button.Style = style;
            }
        }
        catch
        {
        }
    }

}
