using Microsoft.Maui.Controls;
using System.IO.Pipes;
using Microsoft.Windows.AppLifecycle;
using WinRT;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Notifications;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Web;
using SolraVik;
using LorraLix;
using GalmeFen.WorkController;
using ZenvoLix;

namespace EvleLia;

public partial class MainPage : ContentPage
{
}
