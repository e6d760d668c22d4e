/*
 * Application shell; its constructor only loads the XAML-defined layout.
 */
namespace EvleLia;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
