using System.Reflection;
using SegmenterZoom.Utilities;
using UnifiedUI.Controls;

namespace SegmenterZoom.Component
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml: the product's name, version and copyright.
    /// </summary>
    public partial class AboutWindow : UUIModal
    {
        /// <summary>
        /// Nothing below reads ProductInfo before InitializeComponent, so the named text blocks
        /// exist when they are filled.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();

            Title = "About " + ProductInfo.GetProductName();
            productText.Text = ProductInfo.GetProductName() + " " + ProductInfo.GetProductVersion();
            copyrightText.Text = typeof(AboutWindow).Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }
    }
}
