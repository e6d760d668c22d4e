using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Win32.SafeHandles;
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
using EvleLia.Controls;
using EvleLia.Models;
using LorraLix.Models;
using SolraVik;
using Color = Microsoft.Maui.Graphics.Color;
using IPAddress = System.Net.IPAddress;
namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
    }
}
