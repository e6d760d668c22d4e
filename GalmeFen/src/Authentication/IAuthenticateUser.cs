/*
 * Contract for exchanging an email, password and settings for a `UserModel`, synchronously or
 * asynchronously.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Authentication
{
    internal interface IAuthenticateUser
    {
         UserModel Authenticate(string email, string password, Settings settings);
         Task<UserModel> AuthenticateAsync(string email, string password, Settings settings);
    }
}
