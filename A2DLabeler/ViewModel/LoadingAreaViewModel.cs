namespace SegmenterZoom.ViewModel
{
    using GalaSoft.MvvmLight;
    using IOLWrapper;
    using SegmenterZoom.Events;
    using System.Windows;

    /// <summary>
    /// ViewModel of the LoadingArea view
    /// </summary>
    public class LoadingAreaViewModel : ViewModelBase, IProgressSynchronization
    {
        #region Attributes
        /// <summary>
        /// Loading message which will be displayed to the user
        /// </summary>
        private string loadingMessage;

        /// <summary>
        /// Progress message which will be displayed to the user
        /// </summary>
        private string progressMessage;

        /// <summary>
        /// Stores the progress of the existing synchronization
        /// </summary>
        private double progressValue;

        /// <summary>
        /// Stores visibility of loading panel
        /// </summary>
        private System.Windows.Visibility loadingVisibility = System.Windows.Visibility.Hidden;

        /// <summary>
        /// Stores visibility of message progress panel
        /// </summary>
        private System.Windows.Visibility messageVisibility = System.Windows.Visibility.Hidden;

        /// <summary>
        /// Stores visibility of the loading spinner
        /// </summary>
        private System.Windows.Visibility spinnerVisibility = System.Windows.Visibility.Hidden;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingAreaViewModel"/> class
        /// </summary>
        public LoadingAreaViewModel()
        {
            // Register loading messages to show the loading panel or not
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoadingStartedEvent>(this, msg => this.ReceiveLoadingStartedMessage(msg));
            // Both handlers run on the thread that sends the event.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoadingEndedEvent>(this, msg => this.ReceiveLoadingEndedMessage(msg));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets loading message which will be displayed to the user
        /// </summary>
        public string LoadingMessage
        {
            get { return this.loadingMessage; }
            set { this.loadingMessage = value; this.RaisePropertyChanged("LoadingMessage"); }
        }

        /// <summary>
        /// Gets or sets progress message which will be displayed to the user
        /// </summary>
        public string ProgressMessage
        {
            get { return this.progressMessage; }
            set { this.progressMessage = value; this.RaisePropertyChanged("ProgressMessage"); }
        }

        /// <summary>
        /// Gets or sets information about whether the synchronization process has been request to be canceled or not
        /// </summary>
        public bool IsSynchronizationCanceled { get; set; }

        /// <summary>
        /// Gets or sets the synchronization progress. It's used to calculated the progress bar and to show a concatenated message to the user
        /// </summary>
        public double SynchronizationProgress
        {
            get
            {
                return this.progressValue;
            }

            set
            {
                if (this.progressValue != value)
                {
                    this.progressValue = value;
                    // Each change appends another percentage to ProgressMessage instead of
                    // replacing it. Example: from an empty message, 10 then 20 gives " (10%...)
                    // (20%...)". No notification is raised for SynchronizationProgress itself;
                    // bindings see only the ProgressMessage change.
                    this.ProgressMessage += string.Format(" ({0}%...)", this.progressValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the entire Loading area
        /// </summary>
        public System.Windows.Visibility LoadingVisibility
        {
            get { return this.loadingVisibility; }
            // Setting this also sets the message and spinner panels. A per-panel change, such as
            // hiding the spinner, must come after it or it is overwritten.
            set { this.loadingVisibility = value; this.MessageVisibility = this.loadingVisibility; this.SpinnerVisibility = this.loadingVisibility; this.RaisePropertyChanged("LoadingVisibility"); }
        }

        /// <summary>
        /// Gets or sets the visibility of the loading message panel
        /// </summary>
        public System.Windows.Visibility MessageVisibility
        {
            get { return this.messageVisibility; }
            set { this.messageVisibility = value; this.RaisePropertyChanged("MessageVisibility"); }
        }

        /// <summary>
        /// Gets or sets the visibility of the loading spinner
        /// </summary>
        public System.Windows.Visibility SpinnerVisibility
        {
            get { return this.spinnerVisibility; }
            set { this.spinnerVisibility = value; this.RaisePropertyChanged("SpinnerVisibility"); }
        }
        #endregion

        #region MessageHandling

        /// <summary>
        /// Captures <see cref="LoadingStartedEvent"/> message and updates <see cref="LoadingMessage"/> and if needed <see cref="SynchronizationProgress"/> attributes
        /// </summary>
        /// <param name="loadingEvent">LoadingStartedEvent</param>
        public void ReceiveLoadingStartedMessage(LoadingStartedEvent loadingEvent)
        {
            this.LoadingVisibility = System.Windows.Visibility.Visible;
            this.LoadingMessage = loadingEvent.LoadingMessage;

            // Only a visible progress value goes through the setter, which appends text to
            // ProgressMessage.
            if (loadingEvent.LoadingProgressVisibility is System.Windows.Visibility.Visible)
            {
                this.SynchronizationProgress = loadingEvent.LoadingProgress;
            }
            else
            {
                // The field is written directly, so the value is kept without adding progress text
                // or raising notifications.
                this.progressValue = loadingEvent.LoadingProgress;
            }
        }

        /// <summary>
        /// Captures <see cref="LoadingEndedEvent"/> message and updates <see cref="LoadingMessage"/> value and after 2 seconds hides the loading area
        /// </summary>
        /// <param name="loadingEvent">LoadingEndedEvent</param>
        public async void ReceiveLoadingEndedMessage(LoadingEndedEvent loadingEvent)
        {
            // Hiding the spinner first turns it into the marker that is checked after the delay.
            this.SpinnerVisibility = System.Windows.Visibility.Hidden;
            this.LoadingMessage = loadingEvent.Message;
            // As an async void handler, the messenger's Send returns at this await. The area hides
            // two seconds later unless a new loading started in between.
            await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(2));
            // a loading started meanwhile shows its spinner and stays shown
            if (this.SpinnerVisibility == System.Windows.Visibility.Hidden)
            {
                this.LoadingVisibility = System.Windows.Visibility.Hidden;
            }
        }

        #endregion
    }
}
