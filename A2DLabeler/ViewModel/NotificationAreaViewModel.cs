/*
 * Sends NotificationEvent messages from the messenger to a NewMessageAction supplied by the view.
 * When the notification-area feature toggle is off or no action is set, the message goes to
 * Status.Write instead, with its alert level mapped to a severity. The class also holds visibility
 * state for a notification panel and a new-message icon. The icon can only be shown while the
 * stored panel visibility is Visible, and MessageCount shows or hides it.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.Utilities;

namespace SegmenterZoom.ViewModel
{
    public class NotificationAreaViewModel : ViewModelBase
    {
        private Visibility newMessageIconVisibility = Visibility.Hidden;
        private Visibility notificationsVisibility;
        private int messageCount;

        public Visibility NewMessageIconVisibility
        {
            get { return newMessageIconVisibility; }
            set
            {
                // A request to show the icon is dropped unless the stored panel visibility is
                // Visible; hiding it is always allowed.
                if (notificationsVisibility != Visibility.Visible && value == Visibility.Visible) return;
                newMessageIconVisibility = value;
                RaisePropertyChanged(() => NewMessageIconVisibility);
            }
        }

        public Visibility NotificationsVisibility
        {
            // The getter ignores the stored field and reports only the feature toggle, read fresh
            // on each call. The value given to the setter lands in notificationsVisibility, which
            // governs the icon.
            get
            {
                // always default our notification log to off until turned on by certain features
                var notificationAreaFeatureToggle = new NotificationAreaFeatureToggle();
                if (notificationAreaFeatureToggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
            set
            {
                notificationsVisibility = value;
                if (notificationsVisibility != Visibility.Visible)
                {
                    // Hiding or collapsing the panel applies the same value to the icon.
                    NewMessageIconVisibility = value;
                }

                RaisePropertyChanged(() => NotificationsVisibility);
            }
        }

        public int MessageCount
        {
            get { return messageCount; }
            set
            {
                messageCount = value;
                // A count of 3 asks for the icon to be Visible, which is applied only if the panel
                // is stored as Visible; a count of 0 hides it.
                if (messageCount > 0)
                {
                    NewMessageIconVisibility = Visibility.Visible;
                }
                else
                {
                    NewMessageIconVisibility = Visibility.Hidden;
                }

                RaisePropertyChanged(() => MessageCount);
            }
        }

        public Action<NotificationEvent> NewMessageAction { get; set; }

        public NotificationAreaViewModel()
        {
            Messenger.Default.Register<NotificationEvent>(this, msg => NotificationReceived(msg));
        }

        private void NotificationReceived(NotificationEvent msg)
        {
            var notificationAreaFeatureToggle = new NotificationAreaFeatureToggle();
            if (notificationAreaFeatureToggle.FeatureEnabled && NewMessageAction != null)
            {
                NewMessageAction(msg);
            }
            else
            {
                SeverityLevel level;
                // Verbose, Information, Success and any unlisted level all map to Info.
                switch (msg.NotificationType)
                {
                    case AlertLevel.Verbose:
                    case AlertLevel.Information:
                    case AlertLevel.Success:
                        level = SeverityLevel.Info;
                        break;
                    case AlertLevel.Warning:
                        level = SeverityLevel.Warning;
                        break;
                    case AlertLevel.Error:
                        level = SeverityLevel.Error;
                        break;
                    default:
                        level = SeverityLevel.Info;
                        break;
                }

                Status.Write(msg.NotificationMessage, level);
            }
        }
    }
}
