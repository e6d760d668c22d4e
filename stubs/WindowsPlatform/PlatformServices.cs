// Stand-ins for the Windows platform classes that MauiProgram registers (EvleLia.Platforms.Windows:
// FolderPicker, FolderOpener, NotificationService). Their WinUI originals are not in the repository and
// that platform has no backend here; these answer from a setting and write to the console what the
// real ones would show.
using EvleLia.PlatformsInterfaces;

namespace EvleLia.Platforms.Windows
{
    /// <summary>
    /// Picks the folder that the environment variable PELMEREX_PICK_FOLDER names; with none set it
    /// answers as a cancelled picker does, with an empty string.
    /// </summary>
    public class FolderPicker : IFolderPicker
    {
        public Task<string> PickFolderAsync()
        {
            string folderPath = Environment.GetEnvironmentVariable("PELMEREX_PICK_FOLDER") ?? string.Empty;
            Console.WriteLine($"Folder picker: {(folderPath == string.Empty ? "cancelled" : folderPath)}");
            return Task.FromResult(folderPath);
        }
    }

    internal class FolderOpener : IFolderOpener
    {
        public bool Open(string folderPath)
        {
            Console.WriteLine($"Open folder: {folderPath}");
            return true;
        }
    }

    public class NotificationService : INotificationService
    {
        public void ShowNotification(string title, string body)
        {
            Console.WriteLine($"Notification: {title}: {body}");
        }
    }
}
