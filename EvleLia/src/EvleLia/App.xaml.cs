/*
 * Sets up the app window and its first page after seeding local application data with default
 * files. The constructor copies the bundled database, EULA and exclusion list into the user's
 * local data folder, copying each only when it is missing, so existing user copies stay as they
 * are. CreateWindow then loads settings through the service provider and picks the start route
 * from the version token and the stored EULA.
 */
using Microsoft.Extensions.DependencyInjection;

using NLog;
using NLog.Targets;

using LorraLix.Data;
using LorraLix.Models;

namespace EvleLia;

public partial class App : Application
{
    /// <summary>
    /// Window size, also used as the minimum and maximum, so the window keeps this one size and
    /// cannot be resized.
    /// </summary>
    private const int _Height = 757;
    private const int _Width = 1033;

    public App()
    {
        InitializeComponent();
        // The default database, EULA and exclusions are copied to local data before CreateWindow
        // first loads the settings.
        LocalSettings.SetLocalData();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        Settings settings = ServiceProvider.GetService<ISettingsLoader>().LoadSettings();
        AppShell shell = new AppShell();

        // A stored token that differs from this value sends the user to the update page before the
        // EULA is checked.
        if (settings.VersionToken != "E517ABE6-51E2-4E63-ACE1-65DCBAA59024")
        {
            shell.GoToAsync("//UpdatePage");
        }
        else if (settings.EULA == string.Empty)
        {
            shell.GoToAsync("//EULAPage");
        }
        else
        {
            shell.GoToAsync("//MainPage");
        }

        return new Window(shell)
        {
            Height = _Height,
            Width = _Width,
            MinimumHeight = _Height,
            MinimumWidth = _Width,
            MaximumHeight = _Height,
            MaximumWidth = _Width
        };
    }

    private class LocalSettings
    {
        public static void SetLocalData()
        {
            string fileName = string.Empty;
            string dataFilePath = string.Empty;
            string tempFilePath = string.Empty;
            string deniedDirectory = string.Empty;
            string tempPath;
            string localFolder;

            fileName = "PelmerexData.db";
            localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia", "Resources");
            dataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia", "PelmerexTemp");
            tempFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia", "PelmerexDB");
            // The database copy lives under the PelmerexDB folder, which this code holds in
            // tempFilePath.
            tempPath = Path.Combine(tempFilePath, fileName);

            // The Resources folder must exist before the exclusion list and EULA are copied into
            // it.
            Directory.CreateDirectory(localFolder);

            // Copy default directory exclusions and the EULA to local user data
            deniedDirectory = Path.Combine(localFolder, "Exclude_Unity.txt");
            if (!File.Exists(deniedDirectory))
            {
                SetLocalDirectory("Exclude_Unity.txt", deniedDirectory);
            }
            deniedDirectory = Path.Combine(localFolder, "eula.html");
            if (!File.Exists(deniedDirectory))
            {
                SetLocalDirectory("eula.html", deniedDirectory);
            }
 
            Directory.CreateDirectory(dataFilePath);
            Directory.CreateDirectory(tempFilePath);

            if (!File.Exists(tempPath))
            {
                SetLocalDirectory(fileName, tempPath);
            }
        }

        /// <summary>
        /// Copies a file from the application's base directory to deviceFile in 1024-byte chunks.
        /// For example, a 2500-byte file reads 1024, 1024 and then 452 bytes. The next read returns
        /// an empty array, which writes nothing and ends the loop.
        /// </summary>
        public static void SetLocalDirectory(string resourceFileName, string deviceFile)
        {
            using var fileStream = File.OpenWrite(deviceFile);
            // The package files of an unpackaged app stand in its own folder.
            using var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, resourceFileName));

            using BinaryWriter bw = new BinaryWriter(fileStream);
            using BinaryReader br = new BinaryReader(stream);
            int bytesRead = 0;
            int chunkSize = 1024;
            byte[] buffer = new byte[chunkSize];

            do
            {
                buffer = br.ReadBytes(chunkSize);
                bytesRead = buffer.Length;
                bw.Write(buffer);
            }
            while (bytesRead > 0);
        }
    }
}
