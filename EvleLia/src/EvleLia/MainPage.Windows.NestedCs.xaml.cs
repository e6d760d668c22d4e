/*
 * Nests a private sealed class inside MainPage with an empty parameterless constructor.
 */
using Microsoft.Maui.Controls;

namespace EvleLia;

public partial class MainPage : ContentPage
{
    private sealed partial class cs
    {
        public cs()
        {
        }
    }
}
