namespace SegmentationData.Events
{
    public class NotificationEvent
    {
        public NotificationEvent(AlertLevel notificationType, string notificationMessage)
        {
            NotificationType = notificationType;
            NotificationMessage = notificationMessage;
        }

        public AlertLevel NotificationType { get; }
        public string NotificationMessage { get; }
    }
}
