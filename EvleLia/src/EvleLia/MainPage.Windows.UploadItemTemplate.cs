/*
 * Builds in code the row used for each transfer item in a list: a grid of five columns holding
 * labels bound by property name to TransferItemModel. Each row's binding context must therefore be
 * such an item. The grid gets its own name scope so every row can register the same label names
 * without clashing.
 */
using Microsoft.Maui.Controls.Internals;
using EvleLia.Models;

namespace EvleLia;

public partial class MainPage : ContentPage
{
    object LoadUploadItemTemplate()
    {
        INameScope nameScope = new NameScope();

        // Column widths are 75 for type, the remaining width for path, 75 for status, 75 for size
        // and 150 for the modified date, in device-independent units.
        var itemGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(75d, GridUnitType.Absolute)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(75d, GridUnitType.Absolute)),
                new ColumnDefinition(new GridLength(75d, GridUnitType.Absolute)),
                new ColumnDefinition(new GridLength(150d, GridUnitType.Absolute)),
            },
            Style = FindStyle("ZPTableContentGrid"),
            HeightRequest = 24d,
            ZIndex = 0
        };
        NameScope.SetNameScope(itemGrid, nameScope);

        var uploadType = CreateLabel("UploadType", nameof(TransferItemModel.ItemType), 0);
        uploadType.Padding = new Thickness(15d, 0d);
        itemGrid.Children.Add(uploadType);

        var uploadLocation = CreateLabel("UploadLocation", nameof(TransferItemModel.RelativePath), 1);
        uploadLocation.LineBreakMode = LineBreakMode.TailTruncation;
        uploadLocation.SetBinding(ToolTipProperties.TextProperty, nameof(TransferItemModel.ToolTip));
        itemGrid.Children.Add(uploadLocation);

        var uploadStatus = CreateLabel("UploadStatus", nameof(TransferItemModel.Status), 2);
        itemGrid.Children.Add(uploadStatus);

        var uploadSize = CreateLabel("UploadSize", nameof(TransferItemModel.Size), 3);
        itemGrid.Children.Add(uploadSize);

        var uploadModified = CreateLabel("UploadModified", nameof(TransferItemModel.ModifiedDate), 4);
        itemGrid.Children.Add(uploadModified);

        return itemGrid;

        // Creates a label registered in the row's name scope, bound to bindingPath and placed in
        // the given column; its StyleId is set to the name when it has none.
        Label CreateLabel(string name, string bindingPath, int column)
        {
            var label = new Label();
            nameScope.RegisterName(name, label);
            if (label.StyleId == null)
                label.StyleId = name;
            label.SetBinding(Label.TextProperty, bindingPath);
            Grid.SetColumn(label, column);
            label.Style = FindStyle("ZPTableContentItem");
            return label;
        }

        // Looks the style up in the page's resources first, then the application's. A key found in
        // neither throws, as does a value that is not a Style.
        Style FindStyle(string key)
        {
            if (Resources.TryGetValue(key, out var style))
                return (Style)style;
            return (Style)Application.Current!.Resources[key];
        }
    }
}
