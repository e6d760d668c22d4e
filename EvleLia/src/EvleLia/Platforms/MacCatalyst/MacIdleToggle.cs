/*
 * Disables the system idle timer when keepScreenOn is true, and re-enables it when false.
 */
using UIKit;

namespace EvleLia.Platforms.MacCatalyst
{
    static class MacIdleToggle
    {
        internal static void SetIdleTimer(bool keepScreenOn)
        {
            UIApplication.SharedApplication.IdleTimerDisabled = keepScreenOn;
        }
    }
}
