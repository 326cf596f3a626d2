/// <summary>
/// Type values may combine several NOTIFICATION_TYPE flags in one argument.
/// </summary>
public interface NotificationInterface
{
    // set a flag for the push notifications types we'll accept.
    void RegisterForNotification(NOTIFICATION_TYPE type);
    // call this to find out what types of notifications we can respond to.
    NOTIFICATION_TYPE GetEnabledRemoteNotificationTypes();
}
