/*
 * Shows a local notification by first asking for alert permission, then scheduling a single
 * request that fires a quarter second later. If permission is not granted, nothing is shown and
 * nothing is reported.
 */
using System;
using Foundation;
using UserNotifications;
using EvleLia.PlatformsInterfaces;

namespace EvleLia.Platforms.MacCatalyst
{
    public class NotificationService : INotificationService
    {
        public void ShowNotification(string title, string body)
        {
            UNUserNotificationCenter.Current.RequestAuthorization(UNAuthorizationOptions.Alert, (approved, err) =>
            {
                // The authorization error is not examined; only the approved flag decides whether
                // to continue.
                if (!approved) return;

                var content = new UNMutableNotificationContent
                {
                    Title = title,
                    Body = body
                };

                // The 0.25-second, non-repeating interval delivers the notification almost at
                // once, and only once.
                var trigger = UNTimeIntervalNotificationTrigger.CreateTrigger(0.25, false);
                // A new GUID per call keeps each request's identifier distinct, so a later
                // notification never replaces an earlier pending one.
                var request = UNNotificationRequest.FromIdentifier(Guid.NewGuid().ToString(), content, trigger);

                UNUserNotificationCenter.Current.AddNotificationRequest(request, err2 =>
                {
                    // This runs on a callback thread, so a failure is only logged and the
                    // notification is dropped.
                    if (err2 is not null)
                        Console.WriteLine($"Failed to schedule notification: {err2}");
                });
            });
        }
    }
}
