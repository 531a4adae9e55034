/*
 * Code-behind for a modal license dialog. When its scrolled content reaches the bottom, it runs
 * the view model's read command. The accept and decline buttons set the dialog result to true or
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SegmenterZoom.FeatureToggles;
using UnifiedUI.Controls;
using SegmenterZoom.ViewModel;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for EndUserLicenseAgreementWindow.xaml
    /// </summary>
    public partial class EndUserLicenseAgreementWindow : UUIModal
    {
        public EndUserLicenseAgreementWindow()
        {
            InitializeComponent();
        }

        void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sv = FindScroll(sender as Visual);
            // The comparison is exact, so the command runs only at the very end, e.g. offset 500
            // of scrollable height 500. Content that needs no scrolling has both values at 0, so
            // any scroll-changed event there also counts as read.
            if (sv.VerticalOffset == sv.ScrollableHeight)
            {
                var vm = (EndUserLicenseAgreementViewModel)this.DataContext;
                // The DataContext must be this view model type or the cast throws. CanExecute lets
                // the view model refuse, for example after the command has already run.
                if(vm.EulaReadCommand.CanExecute(null))
                {
                    vm.EulaReadCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the given visual if it is a ScrollViewer. Otherwise it
        /// returns the first ScrollViewer among its descendants in child order, or null if there is
        /// none.
        /// </summary>
        public static ScrollViewer FindScroll(Visual visual)
        {
            if (visual is ScrollViewer)
                return visual as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                if (child is Visual)
                {
                    var sv = FindScroll(child as Visual);
                    if (sv != null)
                        return sv;
                }
            }
            return null;
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window shown with ShowDialog closes it and hands
            // this value back to the caller.
            DialogResult = true;
        }

        private void declineButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}
