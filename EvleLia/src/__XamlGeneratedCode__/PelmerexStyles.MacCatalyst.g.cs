#pragma warning disable XFA001, XFA002, IL2026, IL2111

namespace __XamlGeneratedCode__
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources\\Styles\\PelmerexStyles.MacCatalyst.xaml")]
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public partial class __Type215AC9FEEAC8D053 : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
		public __Type215AC9FEEAC8D053() 
		{
			InitializeComponent();
		}
	}
}
#pragma warning restore XFA001, XFA002, IL2026, IL2111
