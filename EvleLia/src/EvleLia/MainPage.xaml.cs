/*
 * Binds one project row's controls by property path to the row's UploadDownloadModel, with both
 * transfer buttons set up by one helper that differs only in which nested transfer model it reads.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Graphics;
using EvleLia.Models;

namespace EvleLia;

public partial class MainPage : ContentPage
{
    // Bindings of one project row in the project list.
    private static void BindProjectRow(Element row, Label nameLabel, Button uploadButton, Button downloadButton, Button folderButton, Label folderLabel)
    {
        // ClassId carries the same token that every button in the row passes as its command
        // parameter.
        row.SetBinding(Element.ClassIdProperty, nameof(UploadDownloadModel.ProjectUserToken));
        nameLabel.SetBinding(Label.TextProperty, nameof(UploadDownloadModel.DisplayName));

        BindTransferButton(uploadButton, nameof(UploadDownloadModel.UploadData));
        BindTransferButton(downloadButton, nameof(UploadDownloadModel.DownloadData));

        folderButton.SetBinding(Button.CommandParameterProperty, nameof(UploadDownloadModel.ProjectUserToken));
        folderLabel.SetBinding(Label.TextProperty, nameof(UploadDownloadModel.ProjectFolder));
    }

    private static void BindTransferButton(Button button, string transferPath)
    {
        // Paths are nested, for example "UploadData.Display", so each button reads from the
        // transfer model inside the row's model.
        button.SetBinding(Button.TextProperty, $"{transferPath}.{nameof(TransferAvailableModel.Display)}");
        button.SetBinding(VisualElement.StyleProperty, $"{transferPath}.{nameof(TransferAvailableModel.ButtonStyle)}");
        button.SetBinding(VisualElement.IsVisibleProperty, $"{transferPath}.{nameof(TransferAvailableModel.Available)}");
        button.SetBinding(VisualElement.IsEnabledProperty, $"{transferPath}.{nameof(TransferAvailableModel.Enabled)}");
        // This binds to the row's token rather than the transfer path, so upload and download
        // commands receive the same parameter.
        button.SetBinding(Button.CommandParameterProperty, nameof(UploadDownloadModel.ProjectUserToken));
    }
}
