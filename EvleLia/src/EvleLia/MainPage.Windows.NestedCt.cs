/*
 * Declares a private, sealed partial class nested in MainPage, with an empty parameterless
 * constructor.
 */
using System.Runtime.CompilerServices;

namespace EvleLia;

public partial class MainPage : global::Microsoft.Maui.Controls.ContentPage 
{
    private sealed partial class ct
    {
        public ct()
        {
        }
    }
}
