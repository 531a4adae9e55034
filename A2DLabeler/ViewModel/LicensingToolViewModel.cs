/*
 * Runs the product's license check and the dialogs around it. CheckLicense maps the product name
 * to a license feature name, a version and a license-file path, then loops on
 * Utilities.LicenseCheck.CheckoutLicense. Each failure opens a modal LicensingToolWindow, and the
 * loop only tries again if Activate ran and wrote a license file; otherwise the application shuts
 * down. For "Device Segmenter" the activation fields are made visible, with HostId read from an
 * lmhostid.exe next to the assembly. Other products instead show a licensing tool that launches
 * the external program named by the TLM_EXE variable, held in TLMApp until it exits or an
 * AppClosingEvent closes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using SegmenterZoom.Component;
using SegmentationData.Events;
using UnifiedUI.Controls;
using System.Configuration;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using ULM;
using SegmenterZoom.Utilities;
using GalaSoft.MvvmLight.Command;

namespace SegmenterZoom.ViewModel
{
    public class LicensingToolViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// This is null until a launch and is set back to null by OnQuit and Close, so the next
        /// launch builds a fresh Process through Initialize.
        /// </summary>
        private Process TLMApp = null;
        private IntPtr TLMAppHWnd = IntPtr.Zero;

        /// <summary>
        /// This starts false and is set to true by ShowLicensingErrorDialog and never cleared, so
        /// after a licensing error any failed launch also shuts the application down.
        /// </summary>
        bool quitApplicationOnTLMLaunchError;

        private Feature feature;
        private string message;
        private string detailsMessage;
        /// <summary>
        /// CheckLicense clears this before each dialog and Activate sets it; it decides whether the
        /// checkout loop tries again or the application shuts down.
        /// </summary>
        private bool activationAttempt;
        /// <summary>
        /// GetHostId returns this value when lmhostid.exe is missing, and Activate then writes no
        /// license file.
        /// </summary>
        private const string NotFound = "NotFound";

        #endregion

        public Feature Feature { get { return feature; } }
        public string Message { get { return message; } }
        public string DetailsMessage { get { return detailsMessage; } }

        private Visibility detailsVisibility = Visibility.Collapsed;
        public Visibility DetailsVisibility
        {
            get { return detailsVisibility; }
            set { detailsVisibility = value; RaisePropertyChanged(() => DetailsVisibility);  }
        }

        private string detailsLabel = "Show details...";
        public string DetailsLabel
        {
            get { return detailsLabel; }
            set { detailsLabel = value; RaisePropertyChanged(() => DetailsLabel); }
        }

        /// <summary>
        /// The product name is read once, when the instance is built.
        /// </summary>
        public string LicensingToolTitle { get; } = ProductInfo.GetProductName();
        private Visibility activationVisibility = Visibility.Hidden;

        /// <summary>
        /// Constructor
        /// </summary>
        public LicensingToolViewModel()
        {
            quitApplicationOnTLMLaunchError = false;

            // Enable logging from console if DRANONO_AAPS_LICENSE_DEBUG is set to the logging folder
            string debugPath = System.Environment.GetEnvironmentVariable("DRANONO_AAPS_LICENSE_DEBUG");
            if (!string.IsNullOrEmpty(debugPath))
                ULM.LicenseCheck.LicenseDebugPath = debugPath;

            // When the application closes, any license manager window this instance launched is
            // closed too.
            Messenger.Default.Register<AppClosingEvent>(this, ReceiveAppClosingEvent);

            // "Segmenter" is returned only for the product "Device Segmenter". GetHostId runs
            // lmhostid.exe synchronously here, so the constructor waits until that process exits.
            if (getLicenseAppName() == "Segmenter")
            {
                LicensingToolVisibility = Visibility.Collapsed;
                ActivationVisibility = Visibility.Visible;
                HostId = GetHostId();
            }
            else
            {
                LicensingToolVisibility = Visibility.Visible;
                ActivationVisibility = Visibility.Hidden;
            }
        }

        private void ReceiveAppClosingEvent(AppClosingEvent appClosingEvent)
        {
            try
            {
                // Close already reports its own errors; this catch is an outer guard so that
                // closing the application does not throw.
                Close();
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new SegmentationData.Events.NotificationEvent(SegmentationData.Events.AlertLevel.errorPopOut, ex.Message));
            }
        }


        /// <summary>
        /// Command for handling button press and launching license manager app.
        /// </summary>
        public ICommand LicensingToolCommand
        {
            get
            {
                // The command parameter is ignored, and the lambda reads the field when it runs,
                // so the quit behaviour follows whatever the flag holds at click time.
                return new RelayCommand<bool>((bool param) => LaunchLicensingApp(quitApplicationOnTLMLaunchError));
            }
        }

        /// <summary>
        /// Command for handling Activate button.
        /// </summary>
        public ICommand ActivateCommand
        {
            get
            {
                // The Window passed as the command parameter is closed after activation. A null
                // parameter is allowed because Activate uses window?.Close().
                return new RelayCommand<Window>(Activate);
            }
        }

        /// <summary>
        /// Command for handling Details button.
        /// </summary>
        public ICommand LicenseDetailsCommand
        {
            get
            {
                return new RelayCommand(ToggleDetailsVisibility);
            }
        }

        /// <summary>
        /// Initializes said process from TLM_EXE Environment Variable.
        /// Binds callback for when process exits.
        /// </summary>
        private void Initialize()
        {
            TLMApp = new Process();
            if (TLMApp != null)
            {
                // If TLM_EXE is not set, FileName stays null, Process.Start throws, and
                // LaunchLicensingApp's catch shows the TLM error dialog.
                string path = Environment.GetEnvironmentVariable("TLM_EXE");
                TLMApp.StartInfo.FileName = path;
                TLMApp.StartInfo.UseShellExecute = true;
                TLMApp.Exited += OnQuit;                
                // Exited is only raised when EnableRaisingEvents is true; without it OnQuit never
                // runs and TLMApp would keep pointing at a finished process.
                TLMApp.EnableRaisingEvents = true;
            }
        }

        // ----- App visibility and Host ID stuff for device segmenter -----

        private Visibility licensingToolVisibility;
        public Visibility LicensingToolVisibility
        {
            get { return licensingToolVisibility; }
            set
            {
                licensingToolVisibility = value;
                RaisePropertyChanged("LicensingToolVisibility");
            }
        }

        public Visibility ActivationVisibility
        {
            get { return activationVisibility; }
            set
            {
                activationVisibility = value;
                RaisePropertyChanged("ActivationVisibility");
            }
        }

        private string hostId;
        public string HostId
        {
            get { return hostId; }
            set { hostId = value; RaisePropertyChanged("HostId"); }
        }

        private string activationCode;
        public string ActivationCode
        {
            get { return activationCode; }
            set { activationCode = value; RaisePropertyChanged("ActivationCode"); }
        }


        private void Activate(Window window)
        {
            // When a host id was found, a single FEATURE line built from HostId and the typed
            // ActivationCode replaces any existing license file. Setting activationAttempt makes
            // CheckLicense retry the checkout once the dialog closes. The window is closed whether
            // or not a file was written.
            if (HostId != NotFound)
            {
                var path = getLicenseFilePath();
                var licenseData = $"FEATURE Segmenter mcslmd 1.0 permanent uncounted HOSTID={HostId} TS_OK SIGN={ActivationCode}";
                File.WriteAllText(path, licenseData);
                activationAttempt = true;
            }

            window?.Close();
        }

        private void ToggleDetailsVisibility()
        {
            // Any state other than Visible, including the initial Collapsed, switches the details
            // on.
            switch (DetailsVisibility)
            {
                case Visibility.Visible:
                    {
                        DetailsVisibility = Visibility.Collapsed;
                        DetailsLabel = "Show Details...";
                        break;
                    }
                default:
                    {
                        DetailsVisibility = Visibility.Visible;
                        DetailsLabel = "Hide Details...";
                        break;
                    }
            }
        }

        private string GetHostId()
        {
            // The tool is looked up in the directory of the executing assembly, not in the current
            // working directory.
            string lmhostidPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "lmhostid.exe");
            if (!File.Exists(lmhostidPath))
            {
                return NotFound;
            }
            else
            {
                var process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = lmhostidPath,
                        Arguments = "-n",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    }
                };

                process.Start();
                // All standard output is read before WaitForExit; reading first keeps a full
                // output pipe from blocking the child while this thread waits for it.
                var hostId = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Only trailing line breaks are removed, so "ABC123\r\n" becomes "ABC123".
                hostId = hostId.TrimEnd('\r', '\n');
                return hostId;
            }
        }

        // ----- Interact with TLM here -----

        /// <summary>
        /// Launches said TLM application. Shows an error dialog if it fails to launch,
        /// e.g. when the environment variables are not set.
        /// </summary>
        private void LaunchLicensingApp(bool quitApplication)
        {
            try
            {
                // The Process is created lazily, and again after OnQuit or Close has cleared it.
                if (TLMApp == null)
                    Initialize();

                TLMApp.Start();
                TLMAppHWnd = TLMApp.MainWindowHandle;
                NativeMethods.SetForegroundWindow(TLMAppHWnd);
            }
            catch
            {
                ShowTLMErrorDialog(quitApplication);
                if (quitApplication)
                {
                    Application.Current.Shutdown();
                }
            }
        }

        private void OnQuit(object sender, EventArgs eventArgs)
        {
            // Unsubscribing and clearing the reference lets the next launch build a new Process
            // instead of reusing the exited one.
            if (TLMApp != null)
            {
                TLMApp.Exited -= OnQuit;
                TLMApp = null;
                TLMAppHWnd = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Closes the License Manager window if it is open and reports any failure.
        /// </summary>
        public void Close()
        {
            if (TLMApp != null)
            {
                try
                {
                    // Events are disabled and OnQuit is detached before closing, so the exit of
                    // the closing process does not run OnQuit. CloseMainWindow asks the program to
                    // close its main window rather than ending the process.
                    TLMApp.EnableRaisingEvents = false;
                    TLMApp.Exited -= OnQuit;
                    TLMApp.CloseMainWindow();
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send(new SegmentationData.Events.NotificationEvent(SegmentationData.Events.AlertLevel.errorPopOut, "Exception closing License Manager window: " + ex.Message));
                }
                finally
                {
                    // The reference is cleared even when closing failed, so a later launch starts
                    // over.
                    TLMApp = null;
                    TLMAppHWnd = IntPtr.Zero;
                }
            }
        }

        // ----- Internal product information stuff -----

        private string getLicenseAppName()
        {
            // An unknown product gives null, which the constructor treats like the non-Segmenter
            // case, showing the licensing tool.
            String productName = ProductInfo.GetProductName();

            switch (productName)
            {
            case "Amira-Avizo 2D Labeler":
                return "FAvizo2DLabeler";
            case "Device Segmenter":
                return "Segmenter";
            default:
                return null;
            }
        }

        private string getLicenseAppVersion()
        {
            string version = ProductInfo.GetProductVersion();
            
            string productName = ProductInfo.GetProductName();

            // The version is cut to its leading parts: "3.2.1" becomes "3.2" for the 2D Labeler
            // and "3" for Device Segmenter. Other products get null.
            switch (productName)
            {
            case "Amira-Avizo 2D Labeler":
                return string.Join(".", version.Split('.').Take(2));
            case "Device Segmenter":
                return string.Join(".", version.Split('.').Take(1));
            default:
                return null;
            }
        }

        /// <summary>
        /// Only Device Segmenter gets a path: SEGMENTER_LICENSE_FILE if it is set, otherwise the
        /// LicenseFileDefaultLocation app setting resolved against the assembly directory. For
        /// example, "C:\Prog\bin" with "..\lic\a.lic" gives "C:\Prog\lic\a.lic". Every other
        /// product gets null.
        /// </summary>
        private string getLicenseFilePath()
        {
            string licenseFilePath = null;

            // Default product license location
            if ( ProductInfo.GetProductName() == "Device Segmenter")
            {
                licenseFilePath = Environment.GetEnvironmentVariable("SEGMENTER_LICENSE_FILE");
            }
            else
            {
                licenseFilePath = null;
            }

            if (ProductInfo.GetProductName() == "Device Segmenter" && licenseFilePath == null)
            {
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string relativePath = ConfigurationManager.AppSettings["LicenseFileDefaultLocation"];
                if (exePath == null || relativePath == null)
                {
                    return null;
                }

                licenseFilePath = Path.GetFullPath(Path.Combine(exePath, relativePath));
            }

            return licenseFilePath;
        }

        // ----- Handling licensing -----

        public void CheckLicense()
        {
            try
            {
                // The feature is cleared so that a value from an earlier call does not survive a
                // failed checkout.
                feature = null;
                var licenseAppName = getLicenseAppName();
                var licenseAppVersion = getLicenseAppVersion();
                var licenseFilePath = getLicenseFilePath();
                // The checkout is retried after each activation attempt until it succeeds or the
                // user closes the dialog without activating.
                while (!Utilities.LicenseCheck.CheckoutLicense(licenseAppName, licenseAppVersion, licenseFilePath, out feature, out message))
                {
                    activationAttempt = false;
                    // The checkout's message is copied into the details before
                    // ShowLicensingErrorDialog replaces message with the dialog prompt.
                    detailsMessage = message;
                    if (feature != null)
                        detailsMessage += "\nFeature: " + feature.Name + "\n" + feature.ToString();

                    ShowLicensingErrorDialog();

                    if (!activationAttempt)
                    {
                        // Shutdown does not stop this method, so the return is needed to leave the
                        // loop.
                        Application.Current.Shutdown();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the check is reported and ends the application.
                Messenger.Default.Send(new SegmentationData.Events.NotificationEvent(SegmentationData.Events.AlertLevel.errorPopOut, ex.Message));
                Application.Current.Shutdown();
            }
        }

        public void ShowLicensingErrorDialog()
        {
            quitApplicationOnTLMLaunchError = true; // Quit application on launch error because product exits anyway
            message = "A licensing error has occured.\n" + ProductInfo.GetProductName() + " will be closed.\n\nDo you want to start the Brimerel Scientific License Manager?";
            // The message is set before the window is created, since Message raises no change
            // notification. ShowDialog blocks, so CheckLicense continues only after the window
            // closes.
            Window window = new LicensingToolWindow();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        public void ShowTLMErrorDialog(bool quitApplication)
        {
            string productLocation = ProductInfo.GetProductLocation();
            // The "../" segments are appended by string concatenation rather than Path.Combine, so
            // productLocation must end with a separator for them to walk up from its folder;
            // GetFullPath then resolves the five parent steps.
            string relativePath = Path.GetFullPath(productLocation + "../../../../../share/license/TLM");

            var message = "Brimerel Scientific License Manager is not available on this device.\n\nPlease run the installation process using the Brimerel Scientific License Manager installer located in \n" + relativePath;
            if (quitApplication)
            {
                message += "\n\nThis application will be closed.";
            }

            UUIMessageBox.Show(Application.Current.MainWindow, message, ProductInfo.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
