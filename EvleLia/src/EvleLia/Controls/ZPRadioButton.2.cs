/*
 * Button with two bindable values, a string RadioID and a bool Checked, both bound one way; this
 * class never changes Checked itself, so whatever code groups the buttons must set it.
 */
using Microsoft.Maui.Controls;

namespace EvleLia.Controls
{
    internal class ZPRadioButton : Button
    {
        public static readonly BindableProperty RadioIDProperty =
        BindableProperty.Create("RadioIDProperty", typeof(string), typeof(ZPRadioButton),
            default(string), BindingMode.OneWay);

        public string RadioID
        {
            get { return (string)GetValue(RadioIDProperty); }
            set { SetValue(RadioIDProperty, value); }
        }

        /// <summary>
        /// The default passed here is null even though the property type is bool, and the
        /// registered name is "CheckedProperty" rather than "Checked".
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
        BindableProperty.Create("CheckedProperty", typeof(bool), typeof(ZPRadioButton),
            null, BindingMode.OneWay);

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

    }
}
