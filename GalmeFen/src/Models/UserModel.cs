/*
 * Holds a user's account state, set through the constructor. Most properties cannot change after
 * construction, but Subscription and FirstUploadComplete have public setters so other code can
 * update them in place.
 */
namespace GalmeFen.Models;
public class UserModel
{
    public UserModel(string _loginToken, string _displayName, bool _loggedIn, bool _subscription, bool _owner, double _storage, double _storageUsed, bool _firstUploadComplete, List<string> _ownedProjects)
    {
        LoginToken = _loginToken;
        DisplayName = _displayName;
        LoggedIn = _loggedIn;
        Subscription = _subscription;
        Owner = _owner;
        Storage = _storage;
        StorageUsed = _storageUsed;
        FirstUploadComplete = _firstUploadComplete;
        // The list is stored by reference, so later changes to the caller's list show through
        // OwnedProjects.
        OwnedProjects = _ownedProjects;
    }

    public string LoginToken { get; private set; }
    public string DisplayName { get; private set; }
    public bool LoggedIn { get; private set; }
    public bool Subscription { get; set; }
    public bool Owner { get; private
        set; }
    public double Storage { get; private set; }
    public double StorageUsed { get; private set; }
    public bool FirstUploadComplete { get; set; }
    public List<string> OwnedProjects { get; private set;}
}
