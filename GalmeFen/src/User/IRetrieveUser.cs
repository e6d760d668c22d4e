/*
 * Contract for fetching the current user's data.
 */
using GalmeFen.Models;

namespace GalmeFen.User
{
    public interface IRetrieveUser
    {
        UserModel RetrieveUserData();
        Task<UserModel> RetrieveUserDataAsync();
    }
}
