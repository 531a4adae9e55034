using ULM;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The program's licence check, done by the licence manager (ULM).
    /// </summary>
    public static class LicenseCheck
    {
        /// <summary>
        /// Checks out the product's licence feature; false, with the reason in the message, when it is refused.
        /// </summary>
        public static bool CheckoutLicense(string featureName, string version, string licenseFilePath, out Feature feature, out string message)
        {
            return ULM.LicenseCheck.CheckoutLicense(featureName, version, licenseFilePath, out feature, out message);
        }
    }
}
