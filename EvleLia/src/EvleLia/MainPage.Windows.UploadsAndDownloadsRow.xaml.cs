/*
 * Builds, in code, one row of the uploads and downloads table: a Grid with five fixed-width
 * columns holding a summary image button, the project name, an upload button, a download button
 * and an "Open" folder button. Every child binds to properties of the row's data item, and every
 * button routes its Pressed, Clicked and pointer events to page handlers. FindTemplateStyle
 * resolves the named styles the row uses, preferring the page's own resources.
 */
namespace EvleLia;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using EvleLia.Controls;
using EvleLia.Models;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Each call creates new controls and gesture recognizers, so rows never share control
    /// instances. The handlers are shared across all rows, and the bound token or folder on each
    /// button identifies the item.
    /// </summary>
    object LoadUploadDownloadRowTemplate()
    {
        var summaryImageBtn = new ZPProjectImageButton();
        var projectName = new Label();
        var uploadPointer = new PointerGestureRecognizer();
        var uploadBtn = new ZPProjectButton();
        var downloadPointer = new PointerGestureRecognizer();
        var downloadBtn = new ZPProjectButton();
        var viewLoadPointer = new PointerGestureRecognizer();
        var viewLoadBtn = new ZPFolderButton();
        var grid = new Grid();

        // Registering the children in a name scope on the grid lets them be found by name within
        // this row alone. Using one page-wide scope instead would make the names collide across
        // rows.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);
        ((INameScope)nameScope).RegisterName("ProjectName", projectName);
        // StyleId is only filled in when nothing has set it already, so an existing value is kept.
        if (projectName.StyleId == null) projectName.StyleId = "ProjectName";
        ((INameScope)nameScope).RegisterName("UploadBtn", uploadBtn);
        if (uploadBtn.StyleId == null) uploadBtn.StyleId = "UploadBtn";
        ((INameScope)nameScope).RegisterName("DownloadBtn", downloadBtn);
        if (downloadBtn.StyleId == null) downloadBtn.StyleId = "DownloadBtn";
        ((INameScope)nameScope).RegisterName("ViewLoadBtn", viewLoadBtn);
        if (viewLoadBtn.StyleId == null) viewLoadBtn.StyleId = "ViewLoadBtn";

        // All widths are absolute, so the row totals 24 + 433 + 140 + 155 + 75 = 827 units and
        // does not stretch with the page.
        grid.ColumnDefinitions = new ColumnDefinitionCollection(
            new ColumnDefinition(new GridLength(24)),
            new ColumnDefinition(new GridLength(433)),
            new ColumnDefinition(new GridLength(140)),
            new ColumnDefinition(new GridLength(155)),
            new ColumnDefinition(new GridLength(75)));
        grid.Style = FindTemplateStyle("ZPTableContentGrid");
        grid.ZIndex = 0;

        Grid.SetColumn(summaryImageBtn, 0);
        summaryImageBtn.Source = ImageSource.FromFile("view_unselected.png");
        // The bound ProjectUserToken lets the shared click handler tell which row's project was
        // clicked.
        summaryImageBtn.SetBinding(ZPProjectImageButton.ProjectUserTokenProperty, new Binding("ProjectUserToken"));
        summaryImageBtn.BorderWidth = 0;
        summaryImageBtn.Background = Brush.Transparent;
        summaryImageBtn.Clicked += OnUpDownSummaryButtonClickedAsync;
        summaryImageBtn.WidthRequest = 58;
        summaryImageBtn.HeightRequest = 31;
        grid.Children.Add(summaryImageBtn);

        projectName.SetBinding(Label.TextProperty, new Binding("DisplayName"));
        Grid.SetColumn(projectName, 1);
        projectName.Style = FindTemplateStyle("ZPTableContentProjectName");
        grid.Children.Add(projectName);

        // Upload text, style, visibility and enabled state all come from the item's UploadData.
        // Changing that data can therefore hide the button, disable it or restyle it with no code
        // here.
        uploadBtn.SetBinding(Button.TextProperty, new Binding("UploadData.Display"));
        uploadBtn.SetBinding(VisualElement.StyleProperty, new Binding("UploadData.ButtonStyle"));
        uploadBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("UploadData.Available"));
        uploadBtn.SetBinding(VisualElement.IsEnabledProperty, new Binding("UploadData.Enabled"));
        Grid.SetColumn(uploadBtn, 2);
        uploadBtn.WidthRequest = 125;
        uploadBtn.SetBinding(ZPProjectButton.ProjectUserTokenProperty, new Binding("ProjectUserToken"));
        // Pressed and pointer enter/exit handlers are the same for upload and download; only the
        // Clicked handler differs.
        uploadBtn.Pressed += OnUploadDownloadButtonPressed;
        uploadBtn.Clicked += OnUploadButtonClickedAsync;
        uploadPointer.PointerEntered += OnUploadDownloadButtonEntered;
        uploadPointer.PointerExited += OnUploadDownloadButtonExited;
        uploadBtn.GestureRecognizers.Add(uploadPointer);
        grid.Children.Add(uploadBtn);

        downloadBtn.SetBinding(Button.TextProperty, new Binding("DownloadData.Display"));
        downloadBtn.SetBinding(VisualElement.StyleProperty, new Binding("DownloadData.ButtonStyle"));
        downloadBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("DownloadData.Available"));
        downloadBtn.SetBinding(VisualElement.IsEnabledProperty, new Binding("DownloadData.Enabled"));
        Grid.SetColumn(downloadBtn, 3);
        downloadBtn.WidthRequest = 141;
        downloadBtn.SetBinding(ZPProjectButton.ProjectUserTokenProperty, new Binding("ProjectUserToken"));
        downloadBtn.Pressed += OnUploadDownloadButtonPressed;
        downloadBtn.Clicked += OnDownloadButtonClickedAsync;
        downloadPointer.PointerEntered += OnUploadDownloadButtonEntered;
        downloadPointer.PointerExited += OnUploadDownloadButtonExited;
        downloadBtn.GestureRecognizers.Add(downloadPointer);
        grid.Children.Add(downloadBtn);

        // The Open button has a fixed text and starting style. It carries the bound ProjectFolder
        // rather than the user token.
        viewLoadBtn.Text = "Open";
        viewLoadBtn.Style = FindTemplateStyle("ZPViewButtonUnselected");
        Grid.SetColumn(viewLoadBtn, 4);
        viewLoadBtn.SetBinding(ZPFolderButton.ProjectFolderProperty, new Binding("ProjectFolder"));
        viewLoadBtn.Pressed += OnViewButtonPressed;
        viewLoadBtn.Clicked += OnViewButtonClickedAsync;
        viewLoadPointer.PointerEntered += OnViewButtonEntered;
        viewLoadPointer.PointerExited += OnViewButtonExited;
        viewLoadBtn.GestureRecognizers.Add(viewLoadPointer);
        grid.Children.Add(viewLoadBtn);

        return grid;
    }

    Style FindTemplateStyle(string key)
    {
        // The page's dictionary is checked first. Only when the key is absent there does the
        // lookup fall back to the application's dictionary through its indexer.
        if (Resources.TryGetValue(key, out var value))
            return (Style)value;
        return (Style)Application.Current.Resources[key];
    }
}
