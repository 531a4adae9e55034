/*
 * Code-behind for the training progress view. It loads its XAML only when the training feature
 * toggle is enabled; otherwise the control stays empty, with no content and no named parts.
 */
using LiveCharts.Wpf;
using SegmenterZoom.FeatureToggles;

using System.Windows;
using System.Windows.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for TrainingProgressControl.xaml
    /// </summary>
    public partial class TrainingProgressControl : UserControl
    {
        public TrainingProgressControl()
        {
            var ftr = new TrainingFeatureToggle();
            if (!ftr.FeatureEnabled)
            {
                return;
            }
            InitializeComponent();
        }
    }
}
