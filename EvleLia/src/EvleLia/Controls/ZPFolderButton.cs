    /*
     * Button carrying a bindable ProjectFolder string, null by default and bound one way, so a
     * click handler can read the folder from the sender.
     */
    namespace EvleLia.Controls
{
    internal class ZPFolderButton : Button
    {
        /// <summary>
        /// The registered name is "ProjectFolderProperty", not "ProjectFolder", so property change
        /// notifications report that longer name.
        /// </summary>
        public static readonly BindableProperty ProjectFolderProperty =
        BindableProperty.Create("ProjectFolderProperty", typeof(string), typeof(ZPFolderButton),
            default(string), BindingMode.OneWay);

        public string ProjectFolder
        {
            get { return (string)GetValue(ProjectFolderProperty); }
            set { SetValue(ProjectFolderProperty, value); }
        }
    }
}
