/*
 * Code-behind for the licensing modal. It loads its XAML, then picks a window icon according to a
 * feature toggle.
 */
using System;
using SegmenterZoom.FeatureToggles;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using UnifiedUI.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for LicensingToolWindow.xaml
    /// </summary>
    public partial class LicensingToolWindow : UUIModal
    {
        public LicensingToolWindow()
        {
            InitializeComponent();

            // The toggle is read once, at construction. If it is enabled the window gets the
            // labeler icon, otherwise the segmenter icon. Both are loaded from application
            // resources through pack URIs.
            var labelerFtp = new LabelerUiFeatureToggle();
            if (labelerFtp.FeatureEnabled) 
            {
                var uri = new Uri("pack://application:,,,/Avizo2DLabeler.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(uri);
            }
            else
            {
                var uri = new Uri("pack://application:,,,/DeviceSegmenter.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(uri);
            }
        }

    }
}
