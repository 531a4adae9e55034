/*
 * Code-behind for the training view. It loads its XAML only when the training feature toggle is
 * enabled; otherwise the control is left blank, with no content and no named parts.
 */
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.ViewModel;

using System.Windows;
using System.Windows.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for TrainingUserControl.xaml
    /// </summary>
    public partial class TrainingUserControl : UserControl
    {
        public TrainingUserControl()
        {
            var ftr = new TrainingFeatureToggle();
            if(!ftr.FeatureEnabled)
            {
                return;
            }
            InitializeComponent();
        }
    }
}
