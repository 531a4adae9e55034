/*
 * Code-behind for the notification area. The view model passes each notification event through a
 * callback. The control shows each one as a popup and as an entry in its list, and counts messages
 * since the last click. Clicking the notification button resets the count and restores the
 * button's default foreground and icon. Both the popup and the list entry get their icon border
 * restyled once they load.
 */
using SegmentationData.Events;
using SegmenterZoom.Component;
using SegmenterZoom.ViewModel;
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UnifiedUI.Controls;
using UnifiedUI.Theme.Palettes;
using UnifiedUI.Utils.Helpers;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for NotificationAreaUserControl.xaml
    /// </summary>
    public partial class NotificationAreaUserControl : UserControl
    {
        /// <summary>
        /// Taken from the DataContext at construction. If that is null, no message callback is
        /// registered.
        /// </summary>
        NotificationAreaViewModel vm;
        public NotificationAreaUserControl()
        {
            InitializeComponent();

            vm = (NotificationAreaViewModel)this.DataContext;

            if(vm != null)
            {
                vm.NewMessageAction = (NotificationEvent ev) => {
                    AddMessage(ev);
                };
            }
        }

        private void NotificationButton_Click(object sender, RoutedEventArgs e)
        {
            // Puts the button's foreground brush and "message" icon template back to their
            // defaults. Setting MessageCount to 0 marks everything received so far as seen.
            NotificationPopupButton.Foreground = (Brush) FindResource(UnifiedUIBrushes.ForegroundBrush);
            NotificationPopupButton.Image = (ControlTemplate) FindResource("message");
            vm.MessageCount = 0;
        }

        private void AddMessage(NotificationEvent notifEvent)
        {
            // Invoke runs the work synchronously on the application dispatcher, so the callback
            // can be raised from any thread. The caller waits until the popup and list entry have
            // been created.
            Application.Current.Dispatcher.Invoke(new System.Action(() => {
                var popup = new NotificationPopup();

                popup.Message = notifEvent.NotificationMessage;

                var notification = new Notification();
                notification.Message = notifEvent.NotificationMessage;
                notification.Loaded += Notification_Loaded;
                

                // Maps the alert level to an icon template and a title. Error and Critical share
                // the danger icon and differ only in title. Any other level leaves both unset, and
                // the popup then copies those unset values.
                switch (notifEvent.NotificationType)
                {
                    case AlertLevel.Debug:
                        notification.IconMessage = (ControlTemplate) FindResource("status.uncomplete.circular");
                        notification.Title = "Debug";
                        break;
                    case AlertLevel.Information:
                        notification.IconMessage = (ControlTemplate)FindResource("status.info.circular");
                        notification.Title = "Information";
                        break;
                    case AlertLevel.Warning:
                        notification.IconMessage = (ControlTemplate)FindResource("status.warning.circular");
                        notification.Title = "Warning";
                        break;
                    case AlertLevel.Error:
                        notification.IconMessage = (ControlTemplate)FindResource("status.danger.circular");
                        notification.Title = "Error";
                        break;
                    case AlertLevel.Critical:
                        notification.IconMessage = (ControlTemplate)FindResource("status.danger.circular");
                        notification.Title = "Critical";
                        break;
                    default:
                        break;
                }

                popup.IconMessage = notification.IconMessage;
                popup.Title = notification.Title;

                popup.IsAttachedToApplication = true;
                
                // Subscribed before Show so the handler catches the popup's first Loaded event.
                popup.Loaded += NotificationPopup_Loaded;


                popup.Show();

                NotificationsList.Items.Add(notification);

                // Incremented on the UI thread together with the list insert. For example, three
                // events after a button click give MessageCount 3.
                vm.MessageCount++;
            }));
            
        }

        private void Notification_Loaded(object sender, RoutedEventArgs e)
        {

            // Looks for the template's Border named "Icon" and gives it the sub-level background.
            // This runs on Loaded because the template parts do not exist earlier. A missing
            // border is skipped.
            Border border = TreeHelper.FindChild<Border>(sender as Notification, "Icon");
            if (border != null)
            {
                border.Background = (Brush)FindResource(UnifiedUIBrushes.BackgroundSubLevel2Brush);
            }
        }

        private void NotificationPopup_Loaded(object sender, RoutedEventArgs e)
        {

            // Same restyling for the popup, with the brush resolved through this control's
            // resources.
            Border border = TreeHelper.FindChild<Border>(sender as NotificationPopup, "Icon");
            if (border != null)
            {
                border.Background = (Brush)FindResource(UnifiedUIBrushes.BackgroundSubLevel2Brush);
            }
        }
    }
}
