/*
 * Builds the row template for the transfer list. Each row is a fixed-height grid of five labels
 * bound to a TransferItemModel's type, path, status, size and modified date. FindStyle supplies
 * their styles from page resources first, then application resources.
 */
using Microsoft.Maui.Controls;
using EvleLia.Models;

namespace EvleLia;

/// <summary>
/// Main Page - Windows Implementation.
/// </summary>
public partial class MainPage : ContentPage
{
    #region Transfer Item Template
    /// <summary>
    /// Builds the row template of the transfer list.
    /// </summary>
    /// <returns>The data template of a transfer item row.</returns>
    private DataTemplate CreateTransferItemTemplate()
    {
        // The factory runs once for each row the list realizes, so every row gets its own grid and
        // labels, and the bindings resolve against that row's item.
        return new DataTemplate(() =>
        {
            // Only the location column stretches. At an 800-unit list width it gets 800 - (75 + 75
            // + 75 + 150) = 425 units.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(75)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(75)),
                    new ColumnDefinition(new GridLength(75)),
                    new ColumnDefinition(new GridLength(150)),
                },
                Style = FindStyle("ZPTableContentGrid"),
                HeightRequest = 24,
                ZIndex = 0,
            };

            var downloadType = new Label
            {
                StyleId = "DownloadType",
                Style = FindStyle("ZPTableContentItem"),
                Padding = new Thickness(15, 0),
            };
            downloadType.SetBinding(Label.TextProperty, nameof(TransferItemModel.ItemType));
            // Each column index must match the order of the ColumnDefinitions above, or labels
            // land under the wrong width.
            Grid.SetColumn(downloadType, 0);
            grid.Children.Add(downloadType);

            var downloadLocation = new Label
            {
                StyleId = "DownloadLocation",
                Style = FindStyle("ZPTableContentItem"),
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            downloadLocation.SetBinding(Label.TextProperty, nameof(TransferItemModel.RelativePath));
            // Hovering the truncated location shows the bound ToolTip text.
            downloadLocation.SetBinding(ToolTipProperties.TextProperty, nameof(TransferItemModel.ToolTip));
            Grid.SetColumn(downloadLocation, 1);
            grid.Children.Add(downloadLocation);

            var downloadStatus = new Label
            {
                StyleId = "DownloadStatus",
                Style = FindStyle("ZPTableContentItem"),
            };
            downloadStatus.SetBinding(Label.TextProperty, nameof(TransferItemModel.Status));
            Grid.SetColumn(downloadStatus, 2);
            grid.Children.Add(downloadStatus);

            var downloadSize = new Label
            {
                StyleId = "DownloadSize",
                Style = FindStyle("ZPTableContentItem"),
            };
            downloadSize.SetBinding(Label.TextProperty, nameof(TransferItemModel.Size));
            Grid.SetColumn(downloadSize, 3);
            grid.Children.Add(downloadSize);

            var downloadModified = new Label
            {
                StyleId = "DownloadModified",
                Style = FindStyle("ZPTableContentItem"),
            };
            downloadModified.SetBinding(Label.TextProperty, nameof(TransferItemModel.ModifiedDate));
            Grid.SetColumn(downloadModified, 4);
            grid.Children.Add(downloadModified);

            return grid;
        });
    }

    /// <summary>
    /// Looks up a style in the page and application resources.
    /// </summary>
    /// <param name="key">Resource key.</param>
    /// <returns>The style, or null when not found.</returns>
    private Style? FindStyle(string key)
    {
        // Page resources are checked first, so a page key shadows an application key of the same
        // name. With no current application, the ?. chain yields null, which is not equal to true.
        if (Resources.TryGetValue(key, out var value) || Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value as Style;
        // A null style leaves the grid or label with its default look.
        return null;
    }
    #endregion
}
