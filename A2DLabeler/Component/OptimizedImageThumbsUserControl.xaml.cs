/*
 * Code-behind for a virtualized thumbnail strip. It uses the messenger to publish which index
 * range of thumbnails is in view, and which thumbnail the user selected. The range is sent when
 * the view model asks for a scroll to the selection, and after scroll changes pass through a
 * debouncer. The bounds come from the inner virtualizing panel's horizontal offset and viewport
 * width, which WPF measures in items when the panel scrolls by item.
 */
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using SegmenterZoom.Utilities;
using SegmenterZoom.ViewModel;
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for OptimizedImageThumbsUserControl.xaml
    /// </summary>
    public partial class OptimizedImageThumbsUserControl : UserControl
    {

        public OptimizedImageThumbsUserControl()
        {
            InitializeComponent();

            var vm = (OptimizedImageThumbsViewModel) this.DataContext;
            if (vm  != null)
            {
                // The view model calls this to bring the selected thumbnail into view and then
                // report the new visible range. It relies on SelectedIndex pointing into Items.
                vm.ScrollAction = () => { 
                    listThumbs.ScrollIntoView(listThumbs.Items[listThumbs.SelectedIndex]);
                    SendThumbnailRangeEvent();
                };
            }
        }

        private void SendThumbnailRangeEvent()
        {
            var panel = GetInnerStackPanel(listThumbs);

            // Example: an offset of 12.6 and a viewport of 8 give MinIndex 12 and MaxIndex 20.
            // Each cast truncates after the sum is taken.
            Messenger.Default.Send(new ThumbnailLoadEvent()
            {
                MinIndex = (int)panel.HorizontalOffset,
                MaxIndex = (int)(panel.HorizontalOffset + panel.ViewportWidth)
            });
        }

        /// <summary>
        /// A single instance is kept for the control so every scroll event goes through the same
        /// debouncer, each with a delay argument of 500.
        /// </summary>
        Debouncer debouncer = new Debouncer();
        private void listBox_ScrollChanged(object sender, RoutedEventArgs e)
        {
            debouncer.Debounce(500, (p) =>
            {
                SendThumbnailRangeEvent();
            });
        }

   
        /// <summary>
        /// Depth-first search for the first VirtualizingStackPanel under the element. Children that
        /// are not FrameworkElements are skipped, and null is returned if no panel is found.
        /// </summary>
        private VirtualizingStackPanel GetInnerStackPanel(FrameworkElement element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    if (child is VirtualizingStackPanel)
                    {
                        return child as VirtualizingStackPanel;
                    }
                    else
                    {
                        VirtualizingStackPanel value = GetInnerStackPanel(child);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
            }
            return null;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly added item is used. Marking the event handled stops it from
            // bubbling further, and then the thumbnail's Index is broadcast.
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as ImageThumbItem;
                if (item != null)
                {
                    listThumbs.ScrollIntoView(listThumbs.Items[listThumbs.SelectedIndex]);

                    e.Handled = true;

                    Console.WriteLine("SELECTION CHANGED: {0}", item.Index);
                    Messenger.Default.Send(new ImageThumbSelectedEvent()
                    {
                        Index = item.Index
                    });
                }
            }

        }

    }
}
