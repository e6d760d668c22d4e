/*
 * Reveals a path in Finder by running the macOS open command with -R. It returns true once the
 * process starts; if starting it throws, it logs the error and returns false.
 */
using EvleLia.PlatformsInterfaces;
using LorraLix.Logging;

namespace EvleLia.Platforms.MacCatalyst
{
    internal class FolderOpener : IFolderOpener
    {
        public bool Open(string folderPath)
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo("open");
                // ArgumentList passes the path as one argument, so spaces in it need no quoting.
                startInfo.ArgumentList.Add("-R");
                startInfo.ArgumentList.Add(folderPath);
                // The command's exit code is never awaited or checked.
                System.Diagnostics.Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                var logger = new EventLogger("MacUAT");
                logger.Log("Error opening folder.");
                logger.Log(ex.Message);
                return false;
            }
        }
    }
}
