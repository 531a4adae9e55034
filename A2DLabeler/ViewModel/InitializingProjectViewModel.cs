/*
 * Creates a project when an InitProjectEvent arrives on the default Messenger. It resets the
 * progress state, then asks a ProjectBrowser to build the project at the event's path, passing
 * itself as the IProgressSynchronization whose progress, message and cancel members it exposes.
 * After the project is built it is named from the event. ProjectCreatedEvent is sent only when the
 * project has at least one series and no cancel was requested; an empty project or a
 * ProjectInitException produces an error NotificationEvent instead. Cancelling only sets a flag,
 * through CancelProjectCreationCommand, which is checked after creation returns.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using IOLWrapper;
using System.Linq.Expressions;
using SegmenterZoom.Events;
using System.IO;
using SegmentationData.Events;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Exceptions;

namespace SegmenterZoom.ViewModel
{
    public class InitializingProjectViewModel : ViewModelBase, IProgressSynchronization
    {
        #region Private

        private ProjectBrowser projectBrowser;
        private bool isCanceled;
        private double progressValue;
        private string progressMessage;

        #endregion

        public InitializingProjectViewModel()
        {
            // The registration lasts for the life of this instance, and the single ProjectBrowser
            // created here is reused for every InitProjectEvent.
            Messenger.Default.Register<InitProjectEvent>(this, (msg) => ReceiveInitProjectEvent(msg));
            projectBrowser = new ProjectBrowser();
        }

        #region Destination dialog

        /// <summary>
        /// Requests cancellation of the data collection creation in progress.
        /// </summary>
        internal void CancelProjectCreation()
        {
            ProgressMessage = "Cancelling data collection creation...";
            // Only a flag is set here, and nothing in this class stops CreateProject itself.
            // ReceiveInitProjectEvent reads the flag after creation so that no ProjectCreatedEvent
            // is sent.
            IsSynchronizationCanceled = true;
        }

        /// <summary>
        /// Command executed when the CancelProjectCreation button is clicked
        /// </summary>
        public ICommand CancelProjectCreationCommand
        {
            get
            {
                // Each read builds a new RelayCommand around the same method.
                return new RelayCommand(CancelProjectCreation);
            }
        }

        #endregion

        #region Message Receivers

        private void ReceiveInitProjectEvent(InitProjectEvent initProjectEvent)
        {
            // The flag is cleared first so that a cancel from an earlier run cannot suppress this
            // run's ProjectCreatedEvent.
            isCanceled = false;
            SynchronizationProgress = 0;
            // The message is blanked first because the setter only notifies on change. If the
            // previous run left the same "Creating data collection..." text, setting it directly
            // would raise no notification.
            ProgressMessage = "";
            ProgressMessage = "Creating data collection...";

            try
            {
                SegmentationData.Interfaces.IProject newImageProject = projectBrowser.CreateProject(initProjectEvent.ProjectPath, this);

                // A null project ends the handler silently, with no notification and no event.
                if (newImageProject == null)
                    return;

                newImageProject.Name = initProjectEvent.Name;

                // A project with no series is reported as an error and is not announced.
                if (newImageProject.SeriesList.Count == 0)
                {
                    Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.errorPopOut, "Error creating data collection, no image data found."));
                    return;
                }

                // A cancelled run ends quietly: the project object was still created, but no
                // ProjectCreatedEvent is sent.
                if (IsSynchronizationCanceled == false)
                {
                    Messenger.Default.Send(new ProjectCreatedEvent { ProjectPath = initProjectEvent.ProjectPath });
                }
            }
            catch (ProjectInitException)
            {
                // Only ProjectInitException is caught here; any other exception goes back out
                // through Messenger.Send to whoever sent the InitProjectEvent. The text shows only
                // the last path segment, so "D:\data\proj1" shows "proj1".
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.errorPopOut, "Unable to create the data collection " + Path.GetFileName(initProjectEvent.ProjectPath)));
            }
        }

        #endregion

        #region Progress bar synchronization

        /// <summary>
        /// Gets/Sets whether the progress synchronization is to be cancelled
        /// Set by the Cancel button.
        /// </summary>
        public bool IsSynchronizationCanceled
        {
            get
            {
                return this.isCanceled;
            }
            set
            {
                // No change notification is raised, so a view bound to this property is not
                // updated when it changes.
                this.isCanceled = value;
            }
        }

        /// <summary>
        /// Gets/Sets the current progress value of the volume loading procedure
        /// </summary>
        public double SynchronizationProgress
        {
            get
            {
                return this.progressValue;
            }
            set
            {
                // Values are compared exactly, so setting the same progress again raises no
                // notification.
                if (this.progressValue != value)
                {
                    this.progressValue = value;
                    RaisePropertyChanged(() => this.SynchronizationProgress);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the current progress message of the volume loading procedure
        /// </summary>
        public string ProgressMessage
        {
            get
            {
                return this.progressMessage;
            }
            set
            {
                if (this.progressMessage != value)
                {
                    this.progressMessage = value;
                    RaisePropertyChanged(() => this.ProgressMessage);
                }
            }
        }
        #endregion
    }
}
