/*
 * Button carrying a bindable ProjectUserToken string, null by default and bound one way, which a
 * handler reads from the sender to know which project was chosen.
 */
namespace EvleLia.Controls
{
    internal class ZPProjectButton : Button
    {
        public static readonly BindableProperty ProjectUserTokenProperty =
        BindableProperty.Create("ProjectUserTokenProperty", typeof(string), typeof(ZPProjectButton),
            default(string), BindingMode.OneWay);

        public string ProjectUserToken
        {
            get { return (string)GetValue(ProjectUserTokenProperty); }
            set { SetValue(ProjectUserTokenProperty, value); }
        }
    }
}
