using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Win32.SafeHandles;
using Microsoft.Windows.Management.Deployment;
using Microsoft.Windows.Management.Workload;
using Microsoft.Windows.Storage;
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Pickers;
using Pelmerex.ZenvoLix.Core.Model;
using Pelmerex.LorraLix;
using Pelmerex.LorraLix.Logging;
using Pelmerex.PelmerexUI.Windows.PelmerexDialogs;
using EvleLia.Controls;
using EvleLia.Extensions;
using EvleLia.Models;
using EvleLia.Views;
using GalmeFen.Presentation;
using GalmeFen.Transfer;
using LorraLix.Common;
using LorraLix.Models;
using SolraVik;
using SolraVik.Core;
using SolraVik.UI;
using Color = Microsoft.Maui.Graphics.Color;
using IPAddress = System.Net.IPAddress;
namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
    }
}
