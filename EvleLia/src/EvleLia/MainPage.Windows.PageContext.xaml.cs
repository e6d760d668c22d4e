/*
 * Gives MainPage's nested private PageContext class a public parameterless constructor whose body
 * does nothing.
 */
using System.IO;
using System.Xml.Serialization;
using LorraLix.Models;
using static EvleLia.MainPage;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Dispatching;
using Path = System.IO.Path;

namespace EvleLia
{
        public partial class MainPage : ContentPage
        {
        private sealed partial class PageContext
        {
            /// <summary>
            /// No other partial part of PageContext may declare another parameterless constructor,
            /// because this one already does.
            /// </summary>
            public PageContext()
            {
            }
        }
    }
}
