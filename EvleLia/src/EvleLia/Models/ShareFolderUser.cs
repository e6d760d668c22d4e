/*
 * Holds one user's entry in a shared-folder list: ID, email and flags. Only NewUser raises
 * PropertyChanged, so bound views refresh for that flag alone.
 */
using System.ComponentModel;

namespace EvleLia.Models
{
    public class ShareFolderUser : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public ShareFolderUser() { }

        public ShareFolderUser(string uniqueID, string email, bool newUser, bool canDelete)
        {
            UniqueID = uniqueID;
            Email = email;
            // Writes the backing field so construction raises no PropertyChanged event.
            _newUser = newUser;
            CanDelete = canDelete;
        }

        public string Email { get; set; }
        public string UniqueID { get; set; }

        private bool _newUser;
        public bool NewUser 
        { 
            get => _newUser;
            set
            {
                // Skips same-value sets: setting true when already true raises nothing.
                if (_newUser != value)
                {
                    _newUser = value;
                    OnPropertyChanged(nameof(NewUser));
                }
            }
        }
        public bool IsShared { get; set; }
        public bool CanDelete { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
