/*
 * Wraps a help viewer for the UI. The constructor creates an HTML5 help system, starts it with the
 * documentation location from app settings and subscribes to two messenger events. A HelpEvent
 * opens its topic and the HelpCommand opens the empty topic; both go through LoadTopic, which
 * turns failures into notifications instead of letting them escape. An AppClosingEvent closes the
 * help system, and an error from that close is reported the same way.
 */
using System;
using System.Configuration;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.Interfaces;
using SegmenterZoom.Utilities;

namespace SegmenterZoom.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {
        private readonly IHelpSystem help;

        public HelpViewModel()
        {
            help = new HelpSystemHtml5();
            // If the DocumentationLocation key is absent, AppSettings returns null and Start
            // receives that null.
            help.Start(ConfigurationManager.AppSettings["DocumentationLocation"],"");

            Messenger.Default.Register<AppClosingEvent>(this, ReceiveAppClosingEvent);
            Messenger.Default.Register<HelpEvent>(this, ReceiveHelpEvent);
        }

        private void ReceiveAppClosingEvent(AppClosingEvent appClosingEvent)
        {
            try
            {
                help.Close();
            }
            catch(Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, exception.Message));
            }
        }

        private void ReceiveHelpEvent(HelpEvent helpEvent)
        {
            LoadTopic(helpEvent.Topic);
        }

        public System.Windows.Input.ICommand HelpCommand
        {
            // A new RelayCommand is built on every read of this property; each one runs ShowHelp.
            get { return new RelayCommand(ShowHelp); }
        }

        private void ShowHelp()
        {
            LoadTopic("");

        }

        private void LoadTopic(string topic)
        {
            if (help != null)
            {
                try
                {
                    // Any exception from the help system becomes an error notification with a
                    // fixed prefix, so a bad topic never reaches the caller.
                    help.LoadTopic(topic);
                }
                catch(Exception exception)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Help System: System failed to load topic. " + exception.Message));
                }
            }
            else
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Help System is not installed or initialized"));
            }
        }
    }
}
