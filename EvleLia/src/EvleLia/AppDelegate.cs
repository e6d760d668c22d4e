/*
 * Registers the Mac Catalyst app delegate, which builds the app by handing off to
 * MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace EvleLia
{
    [Register("AppDelegate")]
    public class AppDelegate : MauiUIApplicationDelegate
    {
        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }
    }
}
