/*
 * Code-behind for the image viewer control that only loads its XAML layout. Any behavior comes
 * from the markup and its bindings.
 */
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.ViewModel;

using System.Windows;
using System.Windows.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for ImageViewerUserControl.xaml
    /// </summary>
    public partial class ImageViewerUserControl : UserControl
    {
        public ImageViewerUserControl()
        {
            InitializeComponent();
        }

    }
}
