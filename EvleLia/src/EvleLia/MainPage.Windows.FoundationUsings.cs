using Microsoft.Maui.Layouts;
using EvleLia.Helper;
using LorraLix.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        
    }
}
