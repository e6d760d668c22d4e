using Android.Database;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using NLog;
using EvleLia.Models;
using LorraLix;
using LorraLix.Models;
using static EvleLia.Models.ZPEnums;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
    }
}
