using Microsoft.Maui.Controls;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System.Web;
using SolraVik;
using LorraLix;
using ZenvoLix;

namespace EvleLia;

public partial class MainPage : ContentPage
{
}
