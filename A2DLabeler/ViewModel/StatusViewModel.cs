/*
 * Gathers status messages from StatusEvent into one growing text and logs each one. Every new
 * message makes the close control visible; the close command hides it and empties the text.
 */
using System;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace SegmenterZoom.ViewModel
{
    public class StatusViewModel : ViewModelBase
    {
        public const string StatusPropertyName = "Status";
        public const string StatusCloseVisibilityPropertyName = "StatusCloseVisibility";
        private string status = string.Empty;
        private Visibility statusCloseVisibility = Visibility.Hidden;

        public StatusViewModel()
        {
            Messenger.Default.Register<StatusEvent>(this, ReceiveStatusEvent);
        }

        /// <summary>
        /// The text is shown first and then written to the Enterprise Library log, with the
        /// severity converted by Value().
        /// </summary>
        private void ReceiveStatusEvent(StatusEvent statusEvent)
        {
            SetStatus(statusEvent.Message);
            Logger.Write(statusEvent.Message, statusEvent.Severity.Value());
        }

        private void SetStatus(string statusMsg, bool error = true)
        {
            // Every message is prefixed with a newline, so the text begins with an empty line.
            this.Status += Environment.NewLine + statusMsg;
            StatusCloseVisibility = Visibility.Visible;
        }

        public string Status
        {
            get
            {
                return status;
            }

            set
            {
                if (status == value)
                {
                    return;
                }

                status = value;
                RaisePropertyChanged(StatusPropertyName);
            }
        }

        public Visibility StatusCloseVisibility
        {
            get
            {
                return statusCloseVisibility;
            }
            set
            {
                statusCloseVisibility = value;
                RaisePropertyChanged(StatusCloseVisibilityPropertyName);
            }
        }

        /// <summary>
        /// Each read returns a new RelayCommand bound to StatusClose.
        /// </summary>
        public ICommand StatusCloseCommand
        {
            get
            {
                return new RelayCommand(StatusClose);
            }
        }

        private void StatusClose()
        {
            StatusCloseVisibility = Visibility.Hidden;
            // Setting the text to empty raises a notification only when there was text before.
            Status = string.Empty;
        }
    }
}
