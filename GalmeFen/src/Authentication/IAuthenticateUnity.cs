/*
 * Contract for deciding whether a folder holds a Unity project.
 */
namespace GalmeFen.Authentication
{
    public interface IAuthenticateUnity
    {
        bool IsUnity(string folderPath);
    }
}
