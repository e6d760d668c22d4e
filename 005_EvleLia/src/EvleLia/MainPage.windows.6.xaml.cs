using System.IO;
using System.Xml.Serialization;
using Windows.ApplicationModel.DataTransfer;
using EvleLia.Interfaces;
using LorraLix.Models;
using static EvleLia.MainPage;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Content;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Path = System.IO.Path;

namespace EvleLia
{
        public partial class MainPage : ContentPage
        {
        private sealed partial class PageContext
        {
            /// <summary>
            /// Takes no arguments and adds no setup of its own, so a PageContext can be created
            /// with new PageContext() wherever the page needs one.
            /// </summary>
            public PageContext()
            {
            }
        }
    }
}
