/*
 * Contract for logging in with email, password and settings, and for logging out, each reporting
 * success as a bool.
 */
using LorraLix.Models;

namespace GalmeFen.User
{
    public interface ILoginUser
    {
        bool LogIn(string email, string password, Settings settings);
        Task<bool> LogInAsync(string email, string password, Settings settings);

        bool LogOut();
        Task<bool> LogOutAsync();
    }
}
