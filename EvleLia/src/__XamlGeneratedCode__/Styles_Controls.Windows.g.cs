// The constructor half of the class generated from Styles_Controls.Windows.xaml, whose InitializeComponent half is
// Styles_Controls.Windows.xaml.cs; the pages merge it by that file's path under Resources/Styles.
[assembly: global::Microsoft.Maui.Controls.Xaml.XamlResourceId("EvleLia.src.Resources.Styles.Styles_Controls.Windows.xaml", "src/Resources/Styles/Styles_Controls.Windows.xaml", typeof(global::__XamlGeneratedCode__.__TypeA8F882E8B18BD0C9))]

namespace __XamlGeneratedCode__
{
	public partial class __TypeA8F882E8B18BD0C9 : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		public __TypeA8F882E8B18BD0C9()
		{
			InitializeComponent();
		}
	}
}
