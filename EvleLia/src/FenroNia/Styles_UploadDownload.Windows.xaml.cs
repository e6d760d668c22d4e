/*
 * Resource dictionary whose constructor fills itself with the resources declared in its markup.
 */
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls.Xaml;
#nullable disable
namespace FenroNia;

public partial class Styles_UploadDownload : global::Microsoft.Maui.Controls.ResourceDictionary
{
    public Styles_UploadDownload() {
        // Without this call the dictionary holds no resources.
        this.InitializeComponent();
    }
}
