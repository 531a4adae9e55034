using System;
using SegmenterZoom.FeatureToggles;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The product's name, version and location. The program is the Amira-Avizo 2D Labeler when its labeler UI is
    /// switched on, else the Device Segmenter.
    /// </summary>
    public static class ProductInfo
    {
        public static string GetProductName()
        {
            return new LabelerUiFeatureToggle().FeatureEnabled ? "Amira-Avizo 2D Labeler" : "Device Segmenter";
        }

        public static string GetProductVersion()
        {
            return typeof(ProductInfo).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The folder of the program, ending with a separator.
        /// </summary>
        public static string GetProductLocation()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
