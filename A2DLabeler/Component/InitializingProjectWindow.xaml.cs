/*
 * Code-behind for the project-initializing modal. The constructor only loads the XAML, so content
 * and bindings live in markup.
 */
using System.Windows;
using System.Windows.Controls;
using UnifiedUI.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for InitializingProjectWindow.xaml
    /// </summary>
    public partial class InitializingProjectWindow : UUIModal
    {
        public InitializingProjectWindow()
        {
            InitializeComponent();
        }
    }
}
