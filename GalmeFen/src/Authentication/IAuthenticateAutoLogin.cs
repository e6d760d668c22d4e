/*
 * Contract that turns a stored user model, a command string and settings into a string result,
 * with blocking and awaitable forms.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Authentication
{
    public interface IAuthenticateAutoLogin
    {
        string Authenticate(UserModel userData, string command, Settings settings);
        Task<string> AuthenticateAsync(UserModel userData, string command, Settings settings);
    }
}
