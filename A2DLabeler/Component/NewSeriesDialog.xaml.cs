/*
 * Code-behind for the new-series modal, which takes its view model from the caller instead of from
 * XAML.
 */
using SegmenterZoom.ViewModel;

using System.Windows;
using System.Windows.Controls;
using UnifiedUI.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for NewSeriesDialog.xaml
    /// </summary>
    public partial class NewSeriesDialog : UUIModal
    {
        public NewSeriesDialog(NewSeriesViewModel vm)
        {
            InitializeComponent();

            DataContext = vm;
            // Any close through this callback sets DialogResult to true, so the ShowDialog caller
            // reads it as success.
            vm.CloseAction = () =>
            {
                this.DialogResult = true;
                this.Close();
            };
        }
    }
}
