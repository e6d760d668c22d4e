/*
 * Contract for classifying a candidate project folder. The enum lists one outcome per check, plus
 * `Allowed` when every check passes.
 */
using LorraLix.DataAccess;
using LorraLix.Models;

namespace GalmeFen.Authentication
{
    public interface IAuthenticatePath
    {
        PathAuthentication Authenticate(string folderPath);
        Task<PathAuthentication> AuthenticateAsync(string folderPath);
    }

    public enum PathAuthentication
    {
        Allowed,
        SubFolder,
        ParentFolder,
        Restricted,
        FolderEndsWithSpace
    }
}
