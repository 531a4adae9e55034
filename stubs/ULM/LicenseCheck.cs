// Stand-in for ULM.LicenseCheck, the licence manager's checkout: it refuses every checkout, whatever key, file or setting is given, and says why.
using System;
using System.IO;

namespace ULM
{
    public static class LicenseCheck
    {
        // Folder where each checkout's outcome is logged, when set.
        public static string LicenseDebugPath { get; set; }

        public static bool CheckoutLicense(string featureName, string version, string licenseFilePath, out Feature feature, out string message)
        {
            feature = new Feature(featureName, version);
            message = "No licence for feature \"" + featureName + "\" version " + version + ": the licence manager (ULM) is not part of this build,"
                + " and its stand-in grants no checkout, whatever key, licence file (" + (licenseFilePath ?? "none") + ") or setting is given.";

            if (!string.IsNullOrEmpty(LicenseDebugPath))
                File.AppendAllText(Path.Combine(LicenseDebugPath, "ulm.log"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine);

            return false;
        }
    }
}
