// Members of another program (its resource grid, themes, upload streams and WinUI input events) that stood
// in MainPage.Windows.DownloadItemTemplate.xaml.cs beside this program's transfer item row; kept out of the build (README).
using Microsoft.Maui.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using System.Diagnostics.CodeAnalysis;
using EvleLia.Models;

namespace EvleLia;

/// <summary>
/// Main Page - Windows Implementation.
/// </summary>
public partial class MainPage : ContentPage
{
    bool _isWindows = false;

    #region Initialization
    /// <summary>
    /// InitializeWindows.
    /// </summary>
    [MemberNotNull(nameof(_uploadAppendStreamTask))]
    public void InitializeWindows()
    {
        _isWindows = true;
        BtnUploadFiles.Clicked += UploadFiles_Button;
        BtnUploadDirectory.Clicked += UploadDirectory_Button;
        SearchBar.TextChanged += SearchBar_TextChanged;
        ActivateResourceDictionariesPlatform(); // Setup Windows based resource styles.
        BindingContext = this._contentModel;
        this._navigation_skip = 0;
        // The grid is built with the header style and template and loads rows through LoadData.
        var drg = new DownloadResourceGrid(EvleLia.Themes.Dark.Grid.ZPTableHeader, headerTemplate, LoadData);
        drg.ResourceLoaded += EvleLia.Themes.Dark.CircularProgressBar.Loaded;
        drg.MouseLeftButtonDown += Resource_MouseLeftButtonDown;
        drg.GestureRecognizers.Add(new DragGestureRecognizer());
        _downloadResourceGridHeader = drg;
        // Starts the background append task with a token that never cancels. The MemberNotNull
        // attribute promises callers the field is set once this method returns.
        _uploadAppendStreamTask = UploadAppendStreamsTask(cancellationToken: default);
    }

    /// <summary>
    /// ApplyTheme Windows.
    /// </summary>
    /// <param name="theme">Theme.</param>
    public void ApplyThemeWindows(PelmerexTheme theme)
    {
        // The returned task is discarded, so this method returns before the theme has been
        // applied.
        _ = Task.Run(() => LaunchApp.ApplyTheme(theme));
    }
    #endregion

    /// <summary>
    /// HandleKeyDown.
    /// </summary>
    /// <param name="sender">An object containing the data of sender.</param>
    /// <param name="args">A System.EventArgs containing the data of event.</param>
    public void HandleKeyDown(object? sender, KeyEventArgs args)
    {

    }

    #region Windows
    private void Resource_MouseLeftButtonDown(object? sender, MouseEventArgs e)
    {
        // Events from any other sender are ignored.
        if ((sender is not DownloadResourceGrid drg))
            return;

        #region DragtGesture LIst
        // If several drag recognizers are attached, the loop keeps the last one.
        DragGestureRecognizer Drg = null!;
        var x = drg.GestureRecognizers;
        foreach (IGestureRecognizer item in x)
        {
            if (item is DragGestureRecognizer)
                Drg = (DragGestureRecognizer)item;
        }

        // The check covers a grid with no drag recognizer, where the field stays null.
        if (Drg is not null)
#pragma warning disable WMAUC1001 // Subscribe to events before set single property
            Drg.DragStarting += DragTappedHandler;
#pragma warning restore WMAUC1001 // Subscribe to events before set single property
        #endregion
        return;
    }

    #endregion
}
