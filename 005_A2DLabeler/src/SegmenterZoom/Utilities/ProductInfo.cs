using System;
using System.Reflection;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The product's name, version and location, as the program's assembly states them.
    /// </summary>
    public static class ProductInfo
    {
        private static readonly Assembly ProductAssembly = typeof(ProductInfo).Assembly;

        public static string GetProductName()
        {
            return ProductAssembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }

        public static string GetProductVersion()
        {
            return ProductAssembly.GetName().Version.ToString();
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
