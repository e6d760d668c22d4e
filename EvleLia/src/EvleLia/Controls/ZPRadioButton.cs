using Microsoft.Maui.Controls;
using System.ComponentModel;

namespace EvleLia.Controls
{
    public partial class ZPRadioButton : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindable so each row's UniqueID can be bound to it in XAML; a button left unbound holds
        /// an empty string, not null.
        /// </summary>
        public static readonly BindableProperty RadioIDProperty =
            BindableProperty.Create(nameof(RadioID), typeof(string), typeof(ZPRadioButton), string.Empty);

        /// <summary>
        /// All three access-level buttons in one row are bound to the same UniqueID, so this value
        /// names the row rather than the button.
        /// </summary>
        public string RadioID
        {
            get => (string)GetValue(RadioIDProperty);
            set => SetValue(RadioIDProperty, value);
        }

        #region PropertyChanged
        //===============================================================
        // Method: OnPropertyChanged
        //---------------------------------------------------------------
        // This calls the OnPropertyChanged event to notify the UI
        // when a trigger value has been changed.
        // Calling OnPropertyChanged is what actually allows the binding
        // to work.
        //===============================================================
        public new event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
