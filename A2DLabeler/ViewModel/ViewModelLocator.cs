using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using SegmenterZoom.FeatureToggles;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// Creates every view model at start, in the order their messages need (each registers for its messages
    /// in its constructor), and hands them to the views and to ServiceLocator.Current.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // The provider is set before any view model exists, so constructors that resolve
            // through ServiceLocator.Current already reach SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            Status = Create<StatusViewModel>();
            NotificationArea = Create<NotificationAreaViewModel>();
            // Created only for the message registrations in its constructor; SimpleIoc keeps it
            // alive although no property holds it.
            Create<LuminanceViewModel>();
            LoadingArea = Create<LoadingAreaViewModel>();
            Main = Create<MainViewModel>();
            // Only one thumbnail view model is created, so either ImageThumbs or
            // OptimizedImageThumbs is always null.
            if (new IOLFeatureToggle().FeatureEnabled)
            {
                OptimizedImageThumbs = Create<OptimizedImageThumbsViewModel>();
            }
            else
            {
                ImageThumbs = Create<ImageThumbsViewModel>();
            }
            ImageThumbsButton = Create<ImageThumbsButtonViewModel>();
            // the thumbnails answer the device that ConfigViewModel selects at start with the server's image counts, which the training needs
            Training = Create<TrainingViewModel>();
            Config = Create<ConfigViewModel>();
            MiscConfig = Create<MiscConfigViewModel>();
            TrainingProgress = Create<TrainingProgressViewModel>();
            LinePlot = Create<LinePlotViewModel>();
            Help = Create<HelpViewModel>();
            LoadingProject = Create<LoadingProjectViewModel>();
            InitializingProject = Create<InitializingProjectViewModel>();
            LicensingTool = Create<LicensingToolViewModel>();
            // Like LuminanceViewModel, created only for its constructor registrations and not
            // exposed.
            Create<EndUserLicenseAgreementViewModel>();
        }

        /// <summary>
        /// SimpleIoc caches the instance that GetInstance creates, so later lookups of T return
        /// this same object.
        /// </summary>
        private static T Create<T>() where T : class
        {
            SimpleIoc.Default.Register<T>();
            return SimpleIoc.Default.GetInstance<T>();
        }

        public StatusViewModel Status { get; }
        public NotificationAreaViewModel NotificationArea { get; }
        public LoadingAreaViewModel LoadingArea { get; }
        public MainViewModel Main { get; }
        public ImageThumbsViewModel ImageThumbs { get; }
        public OptimizedImageThumbsViewModel OptimizedImageThumbs { get; }
        public ImageThumbsButtonViewModel ImageThumbsButton { get; }
        public ConfigViewModel Config { get; }
        public MiscConfigViewModel MiscConfig { get; }
        public TrainingViewModel Training { get; }
        public TrainingProgressViewModel TrainingProgress { get; }
        public LinePlotViewModel LinePlot { get; }
        public HelpViewModel Help { get; }
        public LoadingProjectViewModel LoadingProject { get; }
        public InitializingProjectViewModel InitializingProject { get; }
        public LicensingToolViewModel LicensingTool { get; }
    }
}
