/*
 * Button for a tab strip that carries three bindable values: TabSetName for the group of tabs it
 * belongs to, Selected for its state and TabContentName for the content it stands for. Nothing in
 * this class sets Selected or reacts to it, so the code handling the tabs must update it and show
 * the matching content.
 */
namespace EvleLia.Controls
{
    internal class ZPTabButton : Button
    {
        public static readonly BindableProperty TabSetNameProperty =
        BindableProperty.Create("TabSetNameProperty", typeof(string), typeof(ZPTabButton),
            default(string), BindingMode.OneWay);

        public string TabSetName
        {
            get { return (string)GetValue(TabSetNameProperty); }
            set { SetValue(TabSetNameProperty, value); }
        }

        /// <summary>
        /// The default passed here is null for a bool property, and notifications report the name
        /// "SelectedProperty".
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
        BindableProperty.Create("SelectedProperty", typeof(bool), typeof(ZPTabButton),
            null, BindingMode.OneWay);

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly BindableProperty TabContentNameProperty =
        BindableProperty.Create("TabContentNameProperty", typeof(string), typeof(ZPTabButton),
            default(string), BindingMode.OneWay);

        public string TabContentName
        {
            get { return (string)GetValue(TabContentNameProperty); }
            set { SetValue(TabContentNameProperty, value); }
        }

    }
}
