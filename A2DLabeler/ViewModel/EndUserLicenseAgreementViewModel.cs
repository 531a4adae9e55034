using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SegmenterZoom.Component;
using SegmenterZoom.Properties;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// The end user licence agreement: it can be accepted once read to its end; accepting is stored, declining shuts the program.
    /// </summary>
    public class EndUserLicenseAgreementViewModel : ViewModelBase
    {
        /// <summary>
        /// This starts false, so the agreement must be scrolled to its end before it can be
        /// accepted.
        /// </summary>
        private bool isEulaRead;

        public bool IsEulaRead
        {
            get { return isEulaRead; }
            set
            {
                if (isEulaRead == value)
                {
                    return;
                }

                isEulaRead = value;
                RaisePropertyChanged(() => IsEulaRead);
            }
        }

        /// <summary>
        /// Executed when the agreement's text has been scrolled to its end.
        /// </summary>
        public ICommand EulaReadCommand
        {
            get
            {
                // The command can run only while the agreement is unread, so it takes effect once.
                return new RelayCommand(() => IsEulaRead = true, () => !IsEulaRead);
            }
        }

        public void CheckEulaCompliance()
        {
            var window = new EndUserLicenseAgreementWindow
            {
                DataContext = this,
                Owner = Application.Current.MainWindow
            };

            // Only a dialog result of true stores acceptance; false or null shuts the program
            // down.
            if (window.ShowDialog() == true)
            {
                Settings.Default.EulaAccepted = true;
                Settings.Default.Save();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
    }
}
