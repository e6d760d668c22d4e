/*
 * Platform hook that shows a notification with a title and a body text.
 */
namespace EvleLia.PlatformsInterfaces;

public interface INotificationService
{
    void ShowNotification(string title, string body);
}
