/*
 * Treats a folder as a Unity project only when it holds both `ProjectSettings/ProjectVersion.txt`
 * as a file and an `Assets` directory; if either is missing the answer is false.
 */
namespace GalmeFen.Authentication
{
    internal class AuthenticateUnity : IAuthenticateUnity
	{
		public bool IsUnity(string folderPath)
		{
			try
			{
                var projectVersionFile = Path.Combine(folderPath, "ProjectSettings", "ProjectVersion.txt");
                if (!File.Exists(projectVersionFile)) 
                    return false;

                var assetsFolder = Path.Combine(folderPath, "Assets");
                if (!Directory.Exists(assetsFolder))
                    return false;

                return true;
            }
			catch
			{
				throw;
			}
		}
	}
}
