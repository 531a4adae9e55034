/*
 * Code-behind for the project-loading modal. It gives its DataContext view model a callback that
 * closes this window, so the view model can dismiss it without a reference to the view.
 */
using SegmenterZoom.ViewModel;

using System.Windows;
using System.Windows.Controls;
using UnifiedUI.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for LoadingProjectWindow.xaml
    /// </summary>
    public partial class LoadingProjectWindow : UUIModal
    {
        public LoadingProjectWindow()
        {
            InitializeComponent();

            ((LoadingProjectViewModel)this.DataContext).CloseAction = 
                () => { this.Close(); }; 
        }
    }
}
