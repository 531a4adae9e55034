using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.Models;
using SegmenterZoom.Properties;
using SegmenterZoom.Utilities;

namespace SegmenterZoom.ViewModel
{
    public class MiscConfigViewModel : ViewModelBase
    {
        private string httpProtocol = "http://";
        /// <summary>
        /// Committed values: set on load and by ApplyConfig, and copied back into the pending
        /// properties by CancelConfig.
        /// </summary>
        private string trainingServerName;
        private string inferenceServerName;
        private uint trainingServerPort;
        private uint inferenceServerPort;
        /// <summary>
        /// Upper bound checked by both port setters; a larger value is silently ignored.
        /// </summary>
        private const uint MaxPortNumber = 32000;

        /// <summary>
        /// Values bound to the popup fields; only ApplyConfig copies them into settings.
        /// </summary>
        private string pendingTrainingServerName;
        private string pendingInferenceServerName;
        private uint pendingTrainingServerPort;
        private uint pendingInferenceServerPort;
        private bool miscConfigPopUpIsOpen;

        public MiscConfigViewModel()
        {
            try
            {
                ReadMiscConfig();
            }
            catch(Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, ex.Message));
            }
        }

        public string PendingTrainingServerName
        {
            get { return pendingTrainingServerName; }
            set
            {
                if (pendingTrainingServerName != value)
                {
                    pendingTrainingServerName = value;
                    RaisePropertyChanged(() => PendingTrainingServerName);
                }
            }
        }

        public string PendingInferenceServerName
        {
            get { return pendingInferenceServerName; }
            set
            {
                if (pendingInferenceServerName != value)
                {
                    pendingInferenceServerName = value;
                    RaisePropertyChanged(() => PendingInferenceServerName);
                }
            }
        }

        public uint PendingTrainingServerPort
        {
            get { return pendingTrainingServerPort; }
            set
            {
                if (pendingTrainingServerPort != value)
                {
                    // A port above MaxPortNumber keeps the old value and raises no notification,
                    // so 40000 is dropped while 32000 is accepted; uint rules out negative ports.
                    if (value <= MaxPortNumber)
                    {
                        pendingTrainingServerPort = value;
                        RaisePropertyChanged(() => PendingTrainingServerPort);
                    }
                }
            }
        }

        public uint PendingInferenceServerPort
        {
            get { return pendingInferenceServerPort; }
            set
            {
                if (pendingInferenceServerPort != value)
                {
                    if (value <= MaxPortNumber)
                    {
                        pendingInferenceServerPort = value;
                        RaisePropertyChanged(() => PendingInferenceServerPort);
                    }
                }
            }
        }

        public bool MiscConfigPopUpIsOpen
        {
            get { return miscConfigPopUpIsOpen; }
            set
            {
                // No equality check here: every assignment raises PropertyChanged and broadcasts a
                // MessageBool with the new state, even when the state does not change.
                miscConfigPopUpIsOpen = value;
                RaisePropertyChanged(() => MiscConfigPopUpIsOpen);
                Messenger.Default.Send(new MessageBool()
                {
                    Type = MessageBool.MsgType.MiscConfigPopup,
                    Active = miscConfigPopUpIsOpen
                });
            }
        }

        public System.Windows.Input.ICommand EditConfigFilesCommand
        {
            get { return new RelayCommand(EditConfigFiles); }
        }

        public System.Windows.Input.ICommand ApplyConfigCommand
        {
            get { return new RelayCommand(ApplyConfig); }
        }

        public System.Windows.Input.ICommand CancelConfigCommand
        {
            get { return new RelayCommand(CancelConfig); }
        }

        public System.Windows.Input.ICommand ViewLogCommand
        {
            get { return new RelayCommand(ViewLog); }
        }

        private void EditConfigFiles()
        {
            // Path of the per-user local settings file; the next line gets the application's own
            // config file.
            string configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string appConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            // The main window position is read before the popup closes. Both editors are 600 wide
            // and placed at offsets 150 and 750 from it, so the second starts where the first
            // ends.
            int windowLeft = (int) Application.Current.MainWindow.Left;
            int windowTop = (int) Application.Current.MainWindow.Top;
            MiscConfigPopUpIsOpen = false;
            StartNotePad(configFile, windowLeft + 150, windowTop + 120, 600, 700);
            StartNotePad(appConfigFile, windowLeft + 750, windowTop + 120, 600, 700);
            // Edits made in Notepad are not read back by this code, so the user is asked to
            // restart.
            Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Please restart the application after changing the configuration file."));
        }

        private void StartNotePad(string filename, int x, int y, int width, int height)
        {
            Process process = new Process
            {
                StartInfo =
                {
                    WindowStyle = ProcessWindowStyle.Normal,
                    FileName = "notepad.exe",
                    Arguments = filename
                }
            };
            process.Start();
            // Gives Notepad half a second to create its window. If the window does not exist yet,
            // MainWindowHandle is IntPtr.Zero and the move has no effect.
            Thread.Sleep(500);
            MoveWindow(process.MainWindowHandle, x, y, width, height, true);
        }

        /// <summary>
        /// Win32 MoveWindow, used to place and size each Notepad window; its return value is
        /// ignored.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(
            IntPtr hWnd,
            int X,
            int Y,
            int nWidth,
            int nHeight,
            bool bRepaint
        );

        private void ApplyConfig()
        {
            MiscConfigPopUpIsOpen = false;

            // Settings get the prefixed name while the committed fields keep bare names, and each
            // Save persists to disk straight away.
            Settings.Default.TrainServerName = httpProtocol + PendingTrainingServerName;
            Settings.Default.Save();
            trainingServerName = PendingTrainingServerName;
            Settings.Default.ServerName = httpProtocol + PendingInferenceServerName;
            Settings.Default.Save();
            inferenceServerName = PendingInferenceServerName;

            Settings.Default.TrainServerPort = PendingTrainingServerPort;
            Settings.Default.Save();
            trainingServerPort = PendingTrainingServerPort;
            Settings.Default.ServerPort = PendingInferenceServerPort;
            Settings.Default.Save();
            inferenceServerPort = PendingInferenceServerPort;

            // Only the training server name is broadcast, with the prefix added back; port changes
            // and the inference name are not announced.
            Messenger.Default.Send(new ServerNameChangedEvent { Name = httpProtocol + trainingServerName });
        }

        private void CancelConfig()
        {
            // Assigning through the properties raises change notifications, so the popup fields
            // show the restored values.
            PendingTrainingServerName = trainingServerName;
            PendingInferenceServerName = inferenceServerName;
            PendingTrainingServerPort = trainingServerPort;
            PendingInferenceServerPort = inferenceServerPort;

            MiscConfigPopUpIsOpen = false;
        }

        private void ViewLog()
        {
            string logfile = string.Empty;

            // Reads the application's own config (level None) to find the Enterprise Library
            // logging section.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var loggingConfigSection = (Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings)config.GetSection("loggingConfiguration");
            // Looks up the listener by its configured name; if it is missing or of another type,
            // the cast yields null and a warning is sent instead.
            var oListener = loggingConfigSection.TraceListeners.Get("Rolling Flat File Trace Listener") as Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.RollingFlatFileTraceListenerData;

            if (oListener != null)
            {
                try
                {
                    // e.g. %APPDATA%\Segmenter-Zoom\A2DLogFile.txt
                    string filename = oListener.FileName;

                    // e.g. C:\Users\<user>\AppData\Roaming\Segmenter-Zoom\A2DLogFile.txt
                    string newFilename = string.Empty;
                    string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                    string appDataFolderIndicator = "%APPDATA%\\";

                    // The first characters, as many as the marker has, are cut off and the rest is
                    // joined to the roaming AppData folder: %APPDATA%\X\log.txt becomes
                    // AppData\X\log.txt. Without the marker, newFilename stays empty, File.Exists
                    // is false and the viewer opens with empty text.
                    if (filename.Contains(appDataFolderIndicator))
                    {
                        newFilename = Path.Combine(appDataPath, filename.Substring(appDataFolderIndicator.Length));
                    }

                    if (File.Exists(newFilename))
                    {
                        StringBuilder sbLogFile = new StringBuilder();
                        // FileShare.ReadWrite lets the log be read while the logger still holds it
                        // open for writing.
                        using (FileStream fs = new FileStream(newFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                string line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    sbLogFile.AppendLine(line);
                                }
                            }
                        }
                        logfile = sbLogFile.ToString();
                    }

                    // Shown even when no file was found, in which case logfile is still empty.
                    ViewWindow.Show("Application log", logfile, 750, 500);
                }
                catch(Exception exception)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, exception.Message));
                }

            }
            else
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Unable to find log file."));
            }
        }

        /// <summary>
        /// Each value goes through its Pending setter and is then copied into its committed field.
        /// A stored port above 32000 is dropped by the setter, so both pending and committed stay
        /// 0.
        /// </summary>
        private void ReadMiscConfig()
        {
            PendingTrainingServerName = StripPrefix(Settings.Default.TrainServerName, httpProtocol);
            trainingServerName = PendingTrainingServerName;

            PendingInferenceServerName = StripPrefix(Settings.Default.ServerName, httpProtocol);
            inferenceServerName = PendingInferenceServerName;

            PendingTrainingServerPort = Settings.Default.TrainServerPort;
            trainingServerPort = PendingTrainingServerPort;

            PendingInferenceServerPort = Settings.Default.ServerPort;
            inferenceServerPort = PendingInferenceServerPort;
        }

        private static string StripPrefix(string text, string prefix)
        {
            return (text.StartsWith(prefix)) ? text.Substring(prefix.Length) : text;
        }
    }
}
