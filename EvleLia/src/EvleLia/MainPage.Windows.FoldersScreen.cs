/*
 * Part of MainPage: opens the project folders screen by passing one fixed flag to
 * LoadProjectFoldersScreen.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using NLog;
using EvleLia.Controls;
using EvleLia.Models;
using LorraLix;
using LorraLix.Models;
using GalroRel;
using GalroRel.Models;
using static EvleLia.Models.ZPEnums;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        // Method: ShowLoadFolders
        //---------------------------------------------------------------
        // Shows the Folders screen 
        public async void ShowLoadFolders()
        {
            // Every call from this entry point passes false; no other value reaches the loader
            // from here.
            LoadProjectFoldersScreen(false);
        }
    }
}
