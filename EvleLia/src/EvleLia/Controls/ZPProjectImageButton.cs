/*
 * Image button twin of ZPProjectButton: it carries the same bindable ProjectUserToken string, null
 * by default and bound one way, for a handler to read.
 */
namespace EvleLia.Controls
{
    internal class ZPProjectImageButton : ImageButton
    {
        public static readonly BindableProperty ProjectUserTokenProperty =
        BindableProperty.Create("ProjectUserTokenProperty", typeof(string), typeof(ZPProjectImageButton),
            default(string), BindingMode.OneWay);

        public string ProjectUserToken
        {
            get { return (string)GetValue(ProjectUserTokenProperty); }
            set { SetValue(ProjectUserTokenProperty, value); }
        }
    }
}
