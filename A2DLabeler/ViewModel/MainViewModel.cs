/*
 * Drives a WPF labeling screen where polygons, exclusion holes and numbered anchor circles are
 * drawn on a shared Canvas, and brush or eraser strokes are written into a label image. In every
 * mode, saving turns the canvas polygons into SegShape records and passes them to the active
 * IDataLoader for rasterizing. A feature toggle chooses the loader: a local folder loader that
 * also keeps shapes in a per-image JSON file, or a project loader that reads labeling tasks and
 * label images. MVVM Light Messenger messages drive project loading, image navigation and device
 * selection. Mouse handlers in the view and this class share the moveBehavior, selectedShape,
 * selectedPointIndex, polygonPath and startingLocation fields.
 */
using FeatureToggle;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using SegmentationData.DataLoaders;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using SegmenterData.Interfaces;
using SegmenterZoom.Component;
using SegmenterZoom.Events;
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.Models;
using SegmenterZoom.Properties;
using SegmenterZoom.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using UnifiedUI.Assets;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using Cursor = System.Windows.Input.Cursor;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// Shared state: canvas children at index 0 and 1 are never removed by CleanShapes or
    /// navigation, and index 0 is treated as the ImageViewerUserControl by FitImageToView. Every
    /// other canvas child is an annotation shape or a helper added by this class.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// What the current left-button drag is doing. The view reads it through CurrentBehavior,
        /// and DrawingCompleted, OnMouseLeftButtonUp and OnViewerMouseLeave reset it to None.
        /// </summary>
        public enum MoveBehavior
        {
            None,
            DrawingShape,
            MovingSelectedShape,
            MovingControlPoint,
            ApplyingBrush,
            ApplyingEraser
        }

        /// <summary>
        /// Tool chosen in the toolbar or by shortcut keys. GetLayer and GetShapeType only accept
        /// some of these values and throw for the rest.
        /// </summary>
        public enum ActionMode
        {
            Select,
            CreateAnchor,
            CreatePolygon,
            ExcludingLasso,
            Brush,
            Erase
        }

        private enum HitType
        {
            None, Body, UL, UR, LR, LL, L, R, T, B
        }

        /// <summary>
        /// Polygon being drawn while moveBehavior is DrawingShape. DrawingCompleted either keeps it
        /// as the selection or removes it, and then clears this field.
        /// </summary>
        private Polygon polygonPath;
        private UIElement selectedShape;
        /// <summary>
        /// Index of the vertex nearest the click in the selected polygon (or in the parent polygon
        /// of a clicked control point). Because control points are created in vertex order, it also
        /// indexes selectedControlPoints.
        /// </summary>
        private int? selectedPointIndex;
        private MoveBehavior moveBehavior = MoveBehavior.None;
        /// <summary>
        /// Last mouse position in image coordinates. MoveShape uses it as the base of each
        /// incremental drag delta.
        /// </summary>
        private Point startingLocation = new Point(0, 0);
        public IDataLoader dataLoader;
        private ShapeHelper.AnchorPointDirection anchorPointDirection;
        /// <summary>
        /// Tolerance passed to ApproximateCurve when a drawing is finished. ReadSettings loads it
        /// from settings.
        /// </summary>
        private double polygonAproximationError;
        /// <summary>
        /// Polygons with fewer vertices are discarded on completion and skipped when serialized.
        /// </summary>
        private const int MinimumPointsInPolygon = 3;

        public bool HasLeftMouseButtonBeenClicked = false;
        /// <summary>
        /// Green circle around the first point of a drawing. IsStartingPointHit tests it, and
        /// DrawingCompleted removes it through RemoveStartingPointCircle.
        /// </summary>
        private Polygon startingPointCircle;
        /// <summary>
        /// Draggable handles for the vertices of the selected polygon, one per vertex except the
        /// closing duplicate, in vertex order.
        /// </summary>
        private List<Ellipse> selectedControlPoints;
        /// <summary>
        /// Fixed z-indexes place exclusion holes above every ordinary polygon, control points above
        /// holes, and anchors with their labels on top. Ordinary polygons count up from
        /// currentZIndex, starting at 0.
        /// </summary>
        private const int Z_INDEX_CONTROL_POINTS = 2000999;
        private const int Z_INDEX_EXCLUDING_LASSO = 2000998;
        private const int Z_INDEX_ANCHOR_POINTS = 2001000;
        /// <summary>
        /// Next z-index for an ordinary polygon. It increases by one per polygon and is reset to 0
        /// on image navigation.
        /// </summary>
        private int currentZIndex;
        /// <summary>
        /// Backing field for AnchorPoints, the number of anchors placed so far. A new anchor is
        /// labelled with this count plus one.
        /// </summary>
        private int anchorPoints;
        /// <summary>
        /// Backing field for SelectedAnchorPoint, the label of the anchor clicked in select mode,
        /// or 0 when no anchor is selected.
        /// </summary>
        private int selectedAnchorPoint;
        private bool isContinueAddingChecked;
        private bool isRasterizedEnabled;

        public ImageViewerViewModel ImageViewerVM { get; }

        /// <summary>
        /// The setter shows the continue-adding option once at least one anchor exists.
        /// </summary>
        public int AnchorPoints
        {
            get
            {
                return anchorPoints;
            }
            set
            {
                if (anchorPoints != value)
                {
                    anchorPoints = value;
                    RaisePropertyChanged(() => AnchorPoints);
                    ContinueAddingVisibility = anchorPoints > 0
                        ? Visibility.Visible
                        : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The setter shows the selected-anchor controls and the continue-adding option only while
        /// a label above 0 is selected. Because AnchorPoints also writes ContinueAddingVisibility,
        /// whichever setter runs last decides it.
        /// </summary>
        public int SelectedAnchorPoint
        {
            get
            {
                return selectedAnchorPoint;
            }
            set
            {
                if (selectedAnchorPoint != value)
                {
                    selectedAnchorPoint = value;
                    RaisePropertyChanged(() => SelectedAnchorPoint);
                    SelectedAnchorPointVisibility = selectedAnchorPoint > 0
                        ? Visibility.Visible
                        : Visibility.Hidden;
                    ContinueAddingVisibility = SelectedAnchorPointVisibility;
                }
            }
        }

        /// <summary>
        /// Checking the box calls Anchor1, which enters anchor mode and resumes numbering after the
        /// selected anchor. Unchecking only stores the value.
        /// </summary>
        public bool IsContinueAddingChecked
        {
            get { return isContinueAddingChecked; }
            set
            {
                if (isContinueAddingChecked != value)
                {
                    isContinueAddingChecked = value;
                    RaisePropertyChanged(() => IsContinueAddingChecked);
                    if (isContinueAddingChecked)
                    {
                        Anchor1();
                    }
                }
            }
        }

        private Visibility continueAddingVisibility = Visibility.Hidden;

        public Visibility ContinueAddingVisibility
        {
            get
            {
                return continueAddingVisibility;
            }
            set
            {
                if (continueAddingVisibility != value)
                {
                    continueAddingVisibility = value;
                    RaisePropertyChanged(() => ContinueAddingVisibility);
                }
            }
        }

        private Visibility selectedAnchorPointVisibility = Visibility.Hidden;

        public Visibility SelectedAnchorPointVisibility
        {
            get
            {
                return selectedAnchorPointVisibility;
            }
            set
            {
                if (selectedAnchorPointVisibility != value)
                {
                    selectedAnchorPointVisibility = value;
                    RaisePropertyChanged(() => SelectedAnchorPointVisibility);
                }
            }
        }

        /// <summary>
        /// Each toggle-based property creates a new toggle instance on every read, so it reflects
        /// the toggle's state at the time of the binding read. This one shows the anchor button
        /// only when the labeler UI toggle is off.
        /// </summary>
        public Visibility AnchorPointsButtonVisibility
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (!toggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility MiscSettingsVisibility
        {
            get
            {
                MiscSettingsFeatureToggle toggle = new MiscSettingsFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        private Visibility loadingVisibility = Visibility.Hidden;

        public Visibility LoadingVisibility
        {
            get
            {
                return this.loadingVisibility;
            }
            set
            {
                this.loadingVisibility = value;
                RaisePropertyChanged(() => this.LoadingVisibility);
            }
        }

        public Visibility SynchronizeProjectVisibility
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private bool isSynchronizeDone = true;

        /// <summary>
        /// Finishing or starting a synchronization also sets ProjectReady, which disables shortcut
        /// keys while a sync runs.
        /// </summary>
        public bool IsSynchronizeDone
        {
            get => isSynchronizeDone;
            set
            {
                isSynchronizeDone = value;
                ProjectReady = isSynchronizeDone;
                RaisePropertyChanged(nameof(IsSynchronizeDone));
            }
        }

        public Visibility RasterizeButtonVisibility
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string OpenProjectLabel
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return "Open Data Collection";
                }
                return "Open Folder";
            }
        }

        /// <summary>
        /// Reads true only when the labeler UI toggle is on and a change is pending.
        /// SaveAnnotations clears the flag, while brushing or finishing a drawing sets it.
        /// </summary>
        public bool IsRasterizeEnabled
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                return toggle.FeatureEnabled & isRasterizedEnabled;
            }
            set
            {
                isRasterizedEnabled = value;
                RaisePropertyChanged(nameof(IsRasterizeEnabled));
            }
        }

        public string DeviceLabel
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return "Labeling Task:";
                }
                return "Device";
            }
        }

        public string DeviceToolTip
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return "Current series";
                }
                return "Select, edit or add a device";
            }
        }

        public string SegmentLabel
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (toggle.FeatureEnabled)
                {
                    return "Label";
                }
                return "Segment";
            }
        }


        private IDevice selectedDevice = new Device();

        /// <summary>
        /// Null and unchanged values are ignored. A new device has its name persisted to user
        /// settings right away, and that name is later used as the series to reopen in project
        /// mode.
        /// </summary>
        public IDevice SelectedDevice
        {
            get => selectedDevice;
            set
            {
                if (selectedDevice != value && value != null)
                {
                    selectedDevice = value;
                    Settings.Default.DeviceName = selectedDevice.Name;
                    Settings.Default.Save();
                    RaisePropertyChanged(() => SelectedDevice);
                }
            }
        }

        private Visibility pendingDeviceEditVisibility = Visibility.Hidden;

        public Visibility PendingDeviceEditVisibility
        {
            get => pendingDeviceEditVisibility;
            set
            {
                if (pendingDeviceEditVisibility != value)
                {
                    pendingDeviceEditVisibility = value;
                }
            }
        }

        private bool deviceListPopUpIsOpen;

        public bool DeviceListPopUpIsOpen
        {
            get { return deviceListPopUpIsOpen; }
            set
            {
                if (deviceListPopUpIsOpen != value)
                {
                    deviceListPopUpIsOpen = value;
                    RaisePropertyChanged(() => DeviceListPopUpIsOpen);
                }
            }
        }

        private bool miscConfigPopUpIsOpen;
        public bool MiscConfigPopUpIsOpen
        {
            get
            {
                return miscConfigPopUpIsOpen;
            }
            set
            {
                miscConfigPopUpIsOpen = value;
                RaisePropertyChanged(() => MiscConfigPopUpIsOpen);
            }
        }

        private ObservableCollection<DeviceSegmentViewModel> deviceSegmentList;
        public ObservableCollection<DeviceSegmentViewModel> DeviceSegmentList
        {
            get
            {
                return deviceSegmentList;
            }
            set
            {
                if (deviceSegmentList != value)
                {
                    deviceSegmentList = value;
                    RaisePropertyChanged(() => DeviceSegmentList);
                }
            }
        }

        private DeviceSegmentViewModel selectedDeviceSegment;

        /// <summary>
        /// Before anything else, if a device edit is pending and the device popup is closed, it
        /// switches to polygon mode. Picking a segment while in select mode also switches to
        /// polygon drawing, and in brush or eraser mode it refreshes the preview colours for the
        /// new segment.
        /// </summary>
        public DeviceSegmentViewModel SelectedDeviceSegment
        {
            get { return selectedDeviceSegment; }
            set
            {
                if (PendingDeviceEditVisibility != Visibility.Hidden && !DeviceListPopUpIsOpen)
                {
                    PolygonMask();
                }

                if (selectedDeviceSegment != value)
                {
                    selectedDeviceSegment = value;
                    RaisePropertyChanged(() => SelectedDeviceSegment);

                    if (CurrentMode == ActionMode.Select)
                    {
                        CurrentMode = ActionMode.CreatePolygon;
                    }

                    if (CurrentMode == ActionMode.Brush || CurrentMode == ActionMode.Erase)
                    {
                        if (SelectedDeviceSegment != null)
                        {
                            UpdateBrushPreviewColor();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the segment list from the received device, gives the viewer its colours and
        /// selects the first segment. The device itself is assigned last, so the segment setter
        /// above runs while SelectedDevice still holds the previous device.
        /// </summary>
        void ReceiveADevice(DeviceSelectionEvent msg)
        {
            // The image count is refreshed from the loader, or 0 before any loader exists.
            this.ImageCount = dataLoader?.TotalImages ?? 0;
            DeviceSegmentList = new ObservableCollection<DeviceSegmentViewModel>();
            foreach (var o in msg.Device.DeviceSegments)
            {
                DeviceSegmentList.Add(new DeviceSegmentViewModel(o));
            }

            ImageViewerVM.SetColors(msg.Device.DeviceSegments);

            // reset device segment list and select first item
            if (DeviceSegmentList.Count > 0)
            {
                SelectedDeviceSegment = DeviceSegmentList[0];
            }

            SelectedDevice = msg.Device;
        }


        void ReceiveAPendingDeviceEditVisibility(Visibility pendingDeviceEditVisibility)
        {
            PendingDeviceEditVisibility = pendingDeviceEditVisibility;
        }

        /// <summary>
        /// Opens or closes one of two popups depending on the message type. Other types are
        /// ignored.
        /// </summary>
        void ReceiveAMessageBool(MessageBool msg)
        {
            switch (msg.Type)
            {
                case MessageBool.MsgType.DeviceListPopup:
                    DeviceListPopUpIsOpen = msg.Active;
                    break;
                case MessageBool.MsgType.MiscConfigPopup:
                    MiscConfigPopUpIsOpen = msg.Active;
                    break;
            }
        }

        /// <summary>
        /// Thumbnail indexes are zero-based while SelectImage takes a one-based index. For example,
        /// thumbnail 4 becomes SelectImage(5), which asks the loader for image 4. Clicking the
        /// image already shown does nothing.
        /// </summary>
        void ReceiveImageThumbSelectedEvent(ImageThumbSelectedEvent imageThumbSelectedEvent)
        {
            if (imageThumbSelectedEvent.Index == dataLoader.CurrentImageIndex)
            {
                return;
            }

            int newIndex = imageThumbSelectedEvent.Index;
            SelectImage(newIndex + 1);
        }

        void ReceiveSaveAnnotationsRequestedEvent(SaveAnnotationsRequestedEvent saveAnnotationsRequestedEvent)
        {
            if (saveAnnotationsRequestedEvent.SaveAnnotationsRequested)
            {
                SaveAnnotations();
            }
        }

        /// <summary>
        /// Saves the current image's annotations and then loads the image list of the new project
        /// folder. A ProjectInitException is shown as an error and leaves the project not ready.
        /// </summary>
        void ReceiveProjectReadyEvent(ProjectReadyEvent projectReadyEvent)
        {
            string imagesFolder = projectReadyEvent.ProjectPath;
            SaveData();

            try
            {
                dataLoader.LoadImagesList(imagesFolder);
            }
            catch (ProjectInitException e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
                ProjectReady = false;
                return;
            }

            // The folder is persisted only after the list loaded without error.
            Settings.Default.ImagesFolder = imagesFolder;
            Settings.Default.Save();
            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (toggle.FeatureEnabled)
            {
                // Project mode: the saved series name picks which labeling task to load. A missing
                // series list stops here with ProjectReady left unchanged.
                DataLoaderIol dataLoaderIol = (DataLoaderIol)dataLoader;
                if (dataLoaderIol.SeriesList == null)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Loading data collection failed."));
                    return;
                }

                try
                {
                    ISeries series = dataLoaderIol.SeriesList.Find(x => x.Name == projectReadyEvent.SelectedSeries);
                    dataLoaderIol.LoadSeries(series);
                }
                catch (NullReferenceException)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "The data collection contains no labeling tasks or corrupted ones"));
                    ProjectReady = false;
                    return;
                }
            }
            else
            {
                // Folder mode: the configuration is read later on the UI dispatcher, so
                // ProjectReady is set to true below before that read happens.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    LoadConfiguration(imagesFolder);
                }));
            }

            ProjectReady = true;
        }

        /// <summary>
        /// Runs when the watched image folder changes. Annotations are saved first only when files
        /// were added. In folder mode, a new local loader reloads the list and the current image's
        /// shapes are redrawn from JSON. Anchor state is reset, and thumbnails are rebuilt while
        /// keeping their cache.
        /// </summary>
        void ReceiveAddedOrRemovedFilesInFolderEvent(AddedOrRemovedFilesInFolderEvent addedOrRemovedFilesInFolderEvent)
        {
            if (addedOrRemovedFilesInFolderEvent.Added)
            {
                SaveData();
            }
            string imagesFolder = Settings.Default.ImagesFolder;
            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (!toggle.FeatureEnabled)
            {
                dataLoader = new DataLoaderLocal(ConfigurationManager.AppSettings["WildCard"]);
                dataLoader.LoadImagesList(imagesFolder);
                DeserializeShapes();
            }

            SelectedAnchorPoint = 0;
            AnchorPoints = 0;
            IsContinueAddingChecked = false;
            Messenger.Default.Send(new ImageThumbsFolderEvent()
            {
                FolderPath = imagesFolder,
                SearchPattern = ConfigurationManager.AppSettings["WildCard"],
                KeepCache = true
            });
        }

        void ReceiveImageListEvent(ImageListEvent imageListEvent)
        {
            ImageCount = imageListEvent.ImageCount;
        }

        /// <summary>
        /// Shows the load-project dialog on the UI dispatcher, so a message sent from a background
        /// thread can still open it.
        /// </summary>
        void OpenTaskDialog(ProjectOpenEvent projectEvent)
        {
            var clsDialog = new DialogUtils();
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                clsDialog.ExecLoadProjectDialog();
            }));
        }

        /// <summary>
        /// Ignores the event when the loader index did not change. Otherwise it clears all
        /// annotation children, shows the new image, and restores its annotations: the label image
        /// in project mode, or the JSON shapes in folder mode.
        /// </summary>
        void ReceiveNavigationEvent(NavigationEvent navigationEvent)
        {
            if (navigationEvent.OldImageIndex == dataLoader.CurrentImageIndex)
            {
                return;
            }

            Canvas.Children.RemoveRange(2, Canvas.Children.Count - 2);
            // CurrentImageIndex is one-based for display. Loader index 0 is shown as 1.
            CurrentImageIndex = dataLoader.CurrentImageIndex + 1;
            ImageViewerVM.CurrentImageRawData = dataLoader.CurrentImageData;
            CurrentImageName = dataLoader.CurrentImageName;

            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (toggle.FeatureEnabled)
            {
                ImageViewerVM.CurrentLabelRawData = ((DataLoaderIol)dataLoader).CurrentLabelData;
            }
            else
            {
                DeserializeShapes();
            }

            // Fitting happens only once after scaleToFit is set. It is queued at ApplicationIdle
            // priority so that it runs after the new image has been laid out.
            if (scaleToFit)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                {
                    FitImageToView();
                }));
                scaleToFit = false;
            }

            SelectedAnchorPoint = 0;
            AnchorPoints = 0;
            IsContinueAddingChecked = false;
            // Each image starts its polygon z-order at 0 again.
            currentZIndex = 0;
            Canvas.Focus();
        }

        /// <summary>
        /// Registers every Messenger handler for this instance and creates the image viewer model.
        /// Because Visibility messages are registered by type alone, any Visibility sent through
        /// the default messenger is treated as the pending-device-edit state.
        /// </summary>
        public MainViewModel()
        {
            Messenger.Default.Register<DeviceSelectionEvent>(this, (msg) => { ReceiveADevice(msg); });
            Messenger.Default.Register<Visibility>(this, (pendingDeviceEdit) => { ReceiveAPendingDeviceEditVisibility(pendingDeviceEdit); });
            Messenger.Default.Register<MessageBool>(this, (msg) => { ReceiveAMessageBool(msg); });
            Messenger.Default.Register<ImageThumbSelectedEvent>(this, ReceiveImageThumbSelectedEvent);
            Messenger.Default.Register<SaveAnnotationsRequestedEvent>(this, (msg) => { ReceiveSaveAnnotationsRequestedEvent(msg); });
            Messenger.Default.Register<ProjectReadyEvent>(this, (msg) => { ReceiveProjectReadyEvent(msg); });
            Messenger.Default.Register<ProjectCreatedEvent>(this, (msg) => { ReceiveProjectCreatedEvent(msg); });
            Messenger.Default.Register<AddedOrRemovedFilesInFolderEvent>(this, ReceiveAddedOrRemovedFilesInFolderEvent);
            Messenger.Default.Register<NavigationEvent>(this, (msg) => { ReceiveNavigationEvent(msg); });
            Messenger.Default.Register<ImageListEvent>(this, (msg) => { ReceiveImageListEvent(msg); });
            Messenger.Default.Register<ProjectOpenEvent>(this, (msg) =>
            {
                OpenTaskDialog(msg);
            });
            Messenger.Default.Register<ShowImageThumbsEvent>(this, (msg) =>
            {
                // The bottom margin of the settings panel makes room for the thumbnail strip when
                // it is shown: 270 with the labeler UI toggle on, 385 with it off, and 40 when the
                // strip is hidden.
                SettingOptionVerticalPosition = new Thickness(40, 40, 40, msg.Show ? new LabelerUiFeatureToggle().FeatureEnabled ? 270 : 385 : 40);
            });
            ImageViewerVM = new ImageViewerViewModel();
            if (new LuminanceFeatureToggle().FeatureEnabled)
            {
                ImageViewerVM.LuminanceVm = CommonServiceLocator.ServiceLocator.Current.GetInstance<LuminanceViewModel>();
            }
            selectedControlPoints = new List<Ellipse>();
            LoadingVisibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// brushStrokeThickness is the polygon outline width and the base size of control-point
        /// handles. brushStrokeThicknessMin is the lowest width stylus pressure can produce.
        /// </summary>
        double brushStrokeThickness = 1.0;
        double brushStrokeThicknessMin = 0.5;
        double anchorBrushStrokeThinkness = 2.0;
        /// <summary>
        /// Selected shapes and shapes being drawn are dimmed to this opacity, and restored to
        /// unselectedShapeOpacity when deselected.
        /// </summary>
        double selectedShapeOpacity = 0.50;
        double unselectedShapeOpacity = 1;
        /// <summary>
        /// Makes the next image navigation fit the image to the view once. SelectImageFolder sets
        /// it again before loading a project.
        /// </summary>
        bool scaleToFit = true;

        public Thickness settingOptionPosition = new Thickness(40, 40, 40, 40);

        public Thickness SettingOptionVerticalPosition
        {
            get { return settingOptionPosition; }
            set
            {
                settingOptionPosition = value;
                RaisePropertyChanged("SettingOptionVerticalPosition");
            }
        }

        /// <summary>
        /// Sends LoadProjectEvent from a thread-pool task, so its handlers run off the UI thread
        /// and this handler returns at once.
        /// </summary>
        void ReceiveProjectCreatedEvent(ProjectCreatedEvent msg)
        {
            System.Console.WriteLine("Loading Data Collection");
            Task.Run(() =>
            {
                Messenger.Default.Send(new LoadProjectEvent
                {
                    ProjectPath = msg.ProjectPath
                });
            });
        }

        /// <summary>
        /// Startup sequence: select mode, an optional EULA check, a welcome notice, a license
        /// check, and then ReadSettings to build the loader. Any exception along the way becomes an
        /// error notification rather than stopping startup.
        /// </summary>
        public void Window_Loaded()
        {
            try
            {
                CurrentMode = ActionMode.Select;
                EulaFeatureToggle eulaToggle = new EulaFeatureToggle();
                if (eulaToggle.FeatureEnabled && !Settings.Default.EulaAccepted)
                {
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<EndUserLicenseAgreementViewModel>().CheckEulaCompliance();
                }

                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Welcome to " + ProductInfo.GetProductName() + "!"));
                CommonServiceLocator.ServiceLocator.Current.GetInstance<LicensingToolViewModel>().CheckLicense();

                ReadSettings();
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }
        }

        /// <summary>
        /// On close, listeners are notified first, then the current image's annotations and the
        /// folder configuration are written.
        /// </summary>
        public void Window_Closed()
        {
            Messenger.Default.Send(new AppClosingEvent());

            SaveAnnotations();

            SaveConfiguration(Settings.Default.ImagesFolder);
        }

        /// <summary>
        /// Creates, if needed, a per-user folder under LocalApplicationData named after the
        /// product, with an ImageCollection subfolder. It saves that path as the images folder and
        /// writes a configuration file into it.
        /// </summary>
        string GetDefaultFolder()
        {
            string brandName = "Brimerel Scientific " + ProductInfo.GetProductName();
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), brandName);
            if (!Directory.Exists(appData))
            {
                Directory.CreateDirectory(appData);
            }

            string imageFolder = Path.Combine(appData, "ImageCollection");
            if (!Directory.Exists(imageFolder))
            {
                Directory.CreateDirectory(imageFolder);
            }

            Settings.Default.ImagesFolder = imageFolder;
            Settings.Default.Save();

            SaveConfiguration(imageFolder);
            return imageFolder;
        }

        /// <summary>
        /// Builds the data loader according to the IOL toggle and broadcasts it with
        /// DataLoaderReadyEvent. Folder mode falls back to the default folder when the saved one is
        /// empty or missing. A folder created in this way already received its configuration from
        /// GetDefaultFolder, so LoadConfiguration runs only for an existing folder.
        /// </summary>
        void ReadSettings()
        {
            string imagesFolder = Settings.Default.ImagesFolder;
            IOLFeatureToggle toggle = new IOLFeatureToggle();

            if (!toggle.FeatureEnabled)
            {
                bool created = false;
                if (string.IsNullOrEmpty(imagesFolder) || !Directory.Exists(imagesFolder))
                {
                    imagesFolder = GetDefaultFolder();
                    created = true;
                }

                Messenger.Default.Send(new ImageThumbsFolderEvent()
                {
                    FolderPath = imagesFolder,
                    SearchPattern = ConfigurationManager.AppSettings["WildCard"]
                });

                dataLoader = new DataLoaderLocal(ConfigurationManager.AppSettings["WildCard"]);
                dataLoader.LoadImagesList(imagesFolder);
                if (!created)
                {
                    LoadConfiguration(imagesFolder);
                }
            }
            else
            {
                // Project mode only raises ProjectReadyEvent when the saved path already holds a
                // project, and it uses the saved device name as the series.
                DataLoaderIol iolDataLoader = new DataLoaderIol();
                dataLoader = iolDataLoader;
                if (new ProjectBrowser().ProjectExists(imagesFolder))
                {
                    Messenger.Default.Send(new ProjectReadyEvent()
                    {
                        ProjectPath = imagesFolder,
                        SelectedSeries = Settings.Default.DeviceName
                    });
                }
            }

            Messenger.Default.Send(new DataLoaderReadyEvent()
            {
                DataLoader = dataLoader
            });

            // Read last, so every path through this method, including project mode, sets the
            // approximation tolerance.
            polygonAproximationError = Settings.Default.PolygonApproximationError;
        }

        /// <summary>
        /// Opens a folder picker starting at the saved folder, or at the desktop if none is saved.
        /// It returns an empty string on cancel, and asks for thumbnails of a chosen folder,
        /// keeping the cache.
        /// </summary>
        string GetImagesFolder()
        {
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (string.IsNullOrEmpty(Settings.Default.ImagesFolder))
            {
                folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
            }
            else
            {
                folderDialog.SelectedPath = Settings.Default.ImagesFolder;
            }

            string imagesFolder = string.Empty;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                imagesFolder = folderDialog.SelectedPath;
                if (!string.IsNullOrEmpty(imagesFolder))
                {
                    Messenger.Default.Send(new ImageThumbsFolderEvent()
                    {
                        FolderPath = imagesFolder,
                        SearchPattern = ConfigurationManager.AppSettings["WildCard"],
                        KeepCache = true
                    });
                }
            }

            return imagesFolder;
        }

        /// <summary>
        /// The configuration of the folder being left is saved before the picker opens. Cancelling
        /// the picker returns without further changes.
        /// </summary>
        private void SelectImageFolder()
        {
            SaveConfiguration(Settings.Default.ImagesFolder);

            string imagesFolder = GetImagesFolder();

            if (string.IsNullOrEmpty(imagesFolder))
            {
                return;
            }

            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (toggle.FeatureEnabled)
            {
                // A project folder must have a parent directory, so drive roots are rejected.
                DirectoryInfo info = new DirectoryInfo(imagesFolder);
                if (info.Parent == null)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "The data collection cannot be located at a root directory."));
                    return;
                }

                try
                {
                    // Writability is probed by creating tmp.txt in the folder and deleting it.
                    // UnauthorizedAccessException is reported as a read-only folder and stops the
                    // load.
                    string sTempFilePath = imagesFolder + "\\tmp.txt";
                    StreamWriter sw = File.CreateText(sTempFilePath);
                    try
                    {
                        if (File.Exists(sTempFilePath))
                        {
                            sw.Close();
                            File.Delete(sTempFilePath);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // File is read only
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Unable to write in the chosen directory, please make sure that the Data collection directory is not read-only."));
                    return;
                }


                // A folder without a project is initialised, and an existing one is loaded. Both
                // run on thread-pool tasks so the UI stays responsive.
                if (!new ProjectBrowser().ProjectExists(imagesFolder))
                {
                    Console.WriteLine("Init data collection");
                    Task.Run(() => DoProjectInit(imagesFolder));
                }
                else
                {
                    Console.WriteLine("Loading data collection");
                    scaleToFit = true;
                    Task.Run(() =>
                        Messenger.Default.Send(new LoadProjectEvent
                        {
                            ProjectPath = imagesFolder
                        }));
                }
            }
            else
            {
                // Folder mode skips project handling and goes straight to the ProjectReadyEvent
                // handler.
                Console.WriteLine("Device Segmentor Mode");
                Messenger.Default.Send(new ProjectReadyEvent()
                {
                    ProjectPath = imagesFolder
                });
            }
        }

        /// <summary>
        /// Runs on a worker thread. The init dialog is opened and closed through the UI dispatcher,
        /// and InitProjectEvent is sent in between on the calling thread, with the folder's last
        /// path segment as the project name.
        /// </summary>
        private void DoProjectInit(string folder)
        {
            var clsDialog = new DialogUtils();
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                clsDialog.ExecInitProjectDialog();
            }));

            string name = Path.GetFileName(folder);

            Messenger.Default.Send(new InitProjectEvent()
            {
                ProjectPath = folder,
                Name = name
            });

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                clsDialog.CloseDialog();
            }));
        }

        /// <summary>
        /// Writes the selected device name as indented JSON into the folder's configuration file.
        /// Nothing is written if the folder does not exist.
        /// </summary>
        private void SaveConfiguration(string folder)
        {
            if (Directory.Exists(folder))
            {
                ConfigMemento config = new ConfigMemento()
                {
                    DeviceName = SelectedDevice.Name
                };

                var jsonString = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(GetConfigPath(folder), jsonString);
            }
        }

        private string GetConfigPath(string folder)
        {
            return Path.Combine(folder, "Config-ae9ef0fe-abf1-4e79-9955-a723fbc19a32.json");
        }

        /// <summary>
        /// If the folder has a configuration file, its device name is broadcast as
        /// SelectedDeviceNameChangedEvent and the project is marked ready. Without a file, only a
        /// warning naming the saved default device is sent, and ProjectReady is not changed.
        /// </summary>
        private void LoadConfiguration(string folder)
        {
            string fpath = GetConfigPath(folder);

            if (File.Exists(fpath))
            {
                var serializer = new JsonSerializer();
                using (StreamReader r = new StreamReader(fpath))
                {
                    using (JsonTextReader reader = new JsonTextReader(r))
                    {
                        // The file is first read as a generic JSON token and turned back into text
                        // before being mapped to ConfigMemento.
                        string jsonData = serializer.Deserialize(reader).ToString();
                        ConfigMemento config = JsonConvert.DeserializeObject<ConfigMemento>(jsonData);
                        Messenger.Default.Send(new SelectedDeviceNameChangedEvent()
                        {
                            DeviceName = config.DeviceName
                        });
                    }
                }

                ProjectReady = true;
            }
            else
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning,
                    String.Format("Cannot determine device type using default of: {0}", Settings.Default.DeviceName)));
            }
        }

        public string CurrentImageName
        {
            get { return currentImageName; }
            set
            {
                currentImageName = value;
                RaisePropertyChanged(CurrentImageNamePropertyName);
            }
        }

        public int CurrentImageIndex
        {
            get { return currentImageIndex; }
            set
            {
                currentImageIndex = value;
                RaisePropertyChanged(nameof(CurrentImageIndex));
            }
        }

        /// <summary>
        /// Also derives the number of decimal digits for display. For example, 250 gives
        /// floor(2.398 + 1) = 3 and 1000 gives 4, while 0 gives 0 because the logarithm of 0 is
        /// undefined.
        /// </summary>
        public int ImageCount
        {
            get { return imageCount; }
            set
            {
                imageCount = value;
                if (imageCount == 0)
                {
                    ImageCountDigits = 0;
                }
                else
                {
                    ImageCountDigits = (int)Math.Floor(Math.Log10(value) + 1);
                }

                RaisePropertyChanged(nameof(ImageCount));
            }
        }

        public int ImageCountDigits
        {
            get => imageCountDigits;
            set
            {
                imageCountDigits = value;
                RaisePropertyChanged(nameof(ImageCountDigits));
            }
        }

        /// <summary>
        /// Mode restored after image navigation, and after the last anchor of a device has been
        /// placed.
        /// </summary>
        private ActionMode DefaultMode = ActionMode.CreatePolygon;

        public ActionMode CurrentMode
        {
            get
            {
                return currentMode;
            }
            // Setting the same mode does nothing. Otherwise an unfinished drawing is completed
            // first, so its points are closed and kept or discarded, before the cursor and brush
            // controls change for the new mode.
            set
            {
                if (currentMode == value)
                {
                    return;
                }

                if (moveBehavior == MoveBehavior.DrawingShape)
                {
                    DrawingCompleted();
                }

                currentMode = value;

                SetCursor(CurrentMode);

                if (CurrentMode == ActionMode.Brush || CurrentMode == ActionMode.Erase)
                {
                    BrushPreviewVisibility = Visibility.Visible;
                    BrushThicknessSelectionEnabled = true;
                    UpdateBrushPreviewColor();
                }
                else
                {
                    BrushPreviewVisibility = Visibility.Hidden;
                    BrushThicknessSelectionEnabled = false;
                }

                RaisePropertyChanged(nameof(CurrentMode));
            }
        }

        public MoveBehavior CurrentBehavior => moveBehavior;

        public Visibility LabelerButtonsVisibility
        {
            get
            {
                LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                if (!toggle.FeatureEnabled)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        private int selectedBrushThicknessIndex;
        public int SelectedBrushThicknessIndex
        {
            get
            {
                return selectedBrushThicknessIndex;
            }
            // Maps picker positions 0 to 3 to BrushRadius1 to BrushRadius4 from settings. Any
            // other index, including negative ones, uses BrushRadius5.
            set
            {
                if (selectedBrushThicknessIndex == value)
                {
                    return;
                }

                selectedBrushThicknessIndex = value;
                RaisePropertyChanged(nameof(SelectedBrushThicknessIndex));

                switch (SelectedBrushThicknessIndex)
                {
                    case 0:
                        {
                            BrushRadius = Settings.Default.BrushRadius1;
                        }
                        break;
                    case 1:
                        {
                            BrushRadius = Settings.Default.BrushRadius2;
                        }
                        break;
                    case 2:
                        {
                            BrushRadius = Settings.Default.BrushRadius3;
                        }
                        break;
                    case 3:
                        {
                            BrushRadius = Settings.Default.BrushRadius4;
                        }
                        break;
                    default:
                        {
                            BrushRadius = Settings.Default.BrushRadius5;
                        }
                        break;
                }
            }
        }

        private bool brushThicknessSelectionEnabled;
        public bool BrushThicknessSelectionEnabled
        {
            get
            {
                return brushThicknessSelectionEnabled;
            }
            set
            {
                if (brushThicknessSelectionEnabled == value)
                {
                    return;
                }

                brushThicknessSelectionEnabled = value;
                RaisePropertyChanged(nameof(BrushThicknessSelectionEnabled));
            }
        }

        /// <summary>
        /// Toggle-driven pair: the device text box and the device popup are shown in opposite
        /// states by the SelectDeviceToggle.
        /// </summary>
        public Visibility DeviceTextboxVisibility
        {
            get
            {
                SelectDeviceToggle toggle = new SelectDeviceToggle();

                if (toggle.FeatureEnabled)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility DevicePopupVisibility
        {
            get
            {
                SelectDeviceToggle toggle = new SelectDeviceToggle();

                if (toggle.FeatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        private Visibility brushPreviewVisibility = Visibility.Hidden;
        public Visibility BrushPreviewVisibility
        {
            get
            {
                return brushPreviewVisibility;
            }
            set
            {
                if (brushPreviewVisibility == value)
                {
                    return;
                }

                brushPreviewVisibility = value;
                RaisePropertyChanged(nameof(BrushPreviewVisibility));
            }
        }

        private Brush brushPreview;
        public Brush BrushPreview
        {
            get
            {
                return brushPreview;
            }
            set
            {
                if (brushPreview == value)
                {
                    return;
                }

                brushPreview = value;
                RaisePropertyChanged(nameof(BrushPreview));
            }
        }

        private Brush brushFill;
        public Brush BrushFill
        {
            get
            {
                return brushFill;
            }
            set
            {
                if (brushFill == value)
                {
                    return;
                }

                brushFill = value;
                RaisePropertyChanged(nameof(BrushFill));
            }
        }

        private int brushRadius = 10;
        public int BrushRadius
        {
            get
            {
                return brushRadius;
            }
            // The preview ellipse size depends on the radius, so both properties are raised.
            set
            {
                if (brushRadius == value)
                {
                    return;
                }

                brushRadius = value;
                RaisePropertyChanged(nameof(BrushRadius));
                RaisePropertyChanged(nameof(BrushEllipseSize));
            }
        }

        /// <summary>
        /// Diameter in pixels including the centre pixel. A radius of 10 gives 21.
        /// </summary>
        public int BrushEllipseSize => (brushRadius * 2) + 1;

        /// <summary>
        /// Each command property returns a new RelayCommand on every read, with no CanExecute
        /// condition.
        /// </summary>
        public ICommand SelectionCommand
        {
            get
            {
                return new RelayCommand(Selection);
            }
        }

        public ICommand PolygonCommand
        {
            get
            {
                return new RelayCommand(PolygonMask);
            }
        }

        public ICommand ExcludingLassoCommand
        {
            get
            {
                return new RelayCommand(ExcludingLasso);
            }
        }

        public ICommand BrushCommand
        {
            get
            {
                return new RelayCommand(ActivateBrush);
            }
        }

        public ICommand EraseCommand
        {
            get
            {
                return new RelayCommand(ActivateEraser);
            }
        }

        public ICommand Anchor1Command
        {
            get
            {
                return new RelayCommand(Anchor1);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(Delete);
            }
        }

        public ICommand PreviousImageCommand
        {
            get
            {
                return new RelayCommand(PreviousImage);
            }
        }

        public ICommand NextImageCommand
        {
            get
            {
                return new RelayCommand(NextImage);
            }
        }

        public ICommand SelectImageFolderCommand
        {
            get
            {
                return new RelayCommand(SelectImageFolder);
            }
        }

        public ICommand AboutWindowCommand
        {
            get
            {
                return new RelayCommand(OpenAboutWindow);
            }
        }

        public ICommand RasterizeCommand
        {
            get
            {
                return new RelayCommand(RasterizeImage);
            }
        }

        public ICommand SynchronizeProjectCommand
        {
            get
            {
                return new RelayCommand(SynchronizeProject);
            }
        }

        public ICommand ScaleToFitCommand
        {
            get
            {
                return new RelayCommand(FitImageToView);
            }
        }

        /// <summary>
        /// Assigned by the view. Almost every drawing, selection and save method reads its
        /// children, so it must be set before they run.
        /// </summary>
        public Canvas Canvas { get; set; }

        #region Observable Properties

        /// <summary>
        /// Backing fields of the observable properties defined above. currentImageIndex is
        /// one-based.
        /// </summary>
        public const string CurrentImageNamePropertyName = "CurrentImageName";
        private string currentImageName;
        private int currentImageIndex;
        private int imageCount;
        private int imageCountDigits;
        private ActionMode currentMode;


        /// <summary>
        /// The <see cref="Left" /> property's name.
        /// </summary>
        public const string LeftPropertyName = "Left";

        private int left = 0;

        /// <summary>
        /// Gets the Left property.
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }

            set
            {
                if (left == value)
                {
                    return;
                }

                left = value;
                RaisePropertyChanged(LeftPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Top" /> property's name.
        /// </summary>
        public const string TopPropertyName = "Top";

        private int top = 0;

        /// <summary>
        /// Gets the Top property.
        /// </summary>
        public int Top
        {
            get
            {
                return top;
            }

            set
            {
                if (top == value)
                {
                    return;
                }

                top = value;
                RaisePropertyChanged(TopPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Right" /> property's name.
        /// </summary>
        public const string RightPropertyName = "Right";

        private int right = 0;

        /// <summary>
        /// Gets the Right property.
        /// </summary>
        public int Right
        {
            get
            {
                return right;
            }

            set
            {
                if (right == value)
                {
                    return;
                }

                right = value;
                RaisePropertyChanged(RightPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="MouseX" /> property's name.
        /// </summary>
        public const string MouseXPropertyName = "MouseX";

        private int mouseX;

        /// <summary>
        /// Gets the MouseX property.
        /// </summary>
        public int MouseX
        {
            get
            {
                return mouseX;
            }

            set
            {
                if (mouseX == value)
                {
                    return;
                }

                mouseX = value;
                RaisePropertyChanged(MouseXPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="MouseY" /> property's name.
        /// </summary>
        public const string MouseYPropertyName = "MouseY";

        private int mouseY;

        /// <summary>
        /// Gets the MouseY property.
        /// </summary>
        public int MouseY
        {
            get
            {
                return mouseY;
            }

            set
            {
                if (mouseY == value)
                {
                    return;
                }

                mouseY = value;
                RaisePropertyChanged(MouseYPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProjectReady" /> property's name.
        /// </summary>
        public const string ProjectReadyPropertyName = "ProjectReady";

        /// <summary>
        /// Shortcut keys other than F1 are ignored while this is false.
        /// </summary>
        private bool projectReady = false;

        /// <summary>
        /// Gets the ProjectReady property.
        /// </summary>
        public bool ProjectReady
        {
            get
            {
                return projectReady;
            }

            set
            {
                if (projectReady == value)
                {
                    return;
                }

                projectReady = value;
                RaisePropertyChanged(ProjectReadyPropertyName);
            }
        }

        #endregion

        #region Mouse Events and Helper Methods

        /// <summary>
        /// Sets the application-wide cursor for a mode. Anchor cursors are built from embedded
        /// resource bytes on each call, None shares the North cursor, and modes without a case
        /// clear the override.
        /// </summary>
        private void SetCursor(ActionMode mode)
        {
            switch (mode)
            {
                case ActionMode.CreatePolygon:
                    {
                        LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                        if (toggle.FeatureEnabled)
                        {
                            Mouse.OverrideCursor = UUICursors.PickLassoPlus;
                        }
                        else
                        {
                            Mouse.OverrideCursor = UUICursors.PickLasso;
                        }
                    }
                    break;
                case ActionMode.ExcludingLasso:
                    {
                        Mouse.OverrideCursor = UUICursors.PickLassoMinus;
                    }
                    break;
                case ActionMode.CreateAnchor:
                    {
                        switch (anchorPointDirection)
                        {
                            case ShapeHelper.AnchorPointDirection.None:
                            case ShapeHelper.AnchorPointDirection.North:
                                Mouse.OverrideCursor = new Cursor(new MemoryStream(Resources.Anchor_North));
                                break;
                            case ShapeHelper.AnchorPointDirection.West:
                                Mouse.OverrideCursor = new Cursor(new MemoryStream(Resources.Anchor_West));
                                break;
                            case ShapeHelper.AnchorPointDirection.South:
                                Mouse.OverrideCursor = new Cursor(new MemoryStream(Resources.Anchor_South));
                                break;
                            case ShapeHelper.AnchorPointDirection.East:
                                Mouse.OverrideCursor = new Cursor(new MemoryStream(Resources.Anchor_East));
                                break;
                            case ShapeHelper.AnchorPointDirection.Center:
                                Mouse.OverrideCursor = new Cursor(new MemoryStream(Resources.Anchor_Center));
                                break;
                            default:
                                break;
                        }

                        break;
                    }
                case ActionMode.Brush:
                    {
                        Mouse.OverrideCursor = UUICursors.ToolBrush;
                    }
                    break;
                case ActionMode.Erase:
                    {
                        Mouse.OverrideCursor = UUICursors.ToolEraser;
                    }
                    break;
                default:
                    {
                        Mouse.OverrideCursor = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hit-tests canvas shapes from the highest z-index down, so the topmost hit wins, and
        /// skips the brush footprint. A hit on an anchor records its label as SelectedAnchorPoint.
        /// A miss clears the selection and the selected anchor.
        /// </summary>
        bool SelectShapeByType(Point absoluteMouseLocation)
        {
            var shapes = Canvas.Children.OfType<Shape>().OrderByDescending(x => Panel.GetZIndex(x));
            bool anchorWasSelected = false;
            foreach (var shape in shapes)
            {
                if (shape.Name == "BrushPrint")
                {
                    continue;
                }

                if (IsShapeHit(shape, absoluteMouseLocation))
                {
                    ShapeTag tag = (ShapeTag)shape.Tag;
                    if (tag.Type.Equals(ShapeHelper.ShapeTypes.AnchorPoint))
                    {
                        anchorWasSelected = true;
                        SelectedAnchorPoint = (int)tag.Label;
                    }

                    return true;
                }
            }

            if (!anchorWasSelected)
            {
                selectedShape = null;
            }

            SelectedAnchorPoint = 0;
            return false;
        }

        /// <summary>
        /// A hit on a control-point ellipse starts a vertex drag, and a hit inside a polygon starts
        /// a whole-shape drag. Either way the shape becomes selected, captures the mouse, is
        /// dimmed, and records the nearest vertex index.
        /// </summary>
        bool IsShapeHit(Shape shape, Point absoluteMouseLocation)
        {
            Polygon polygon = shape as Polygon;
            if (shape is Ellipse ellipse)
            {
                if (absoluteMouseLocation.IsPointInsideEllipse(ellipse, 0))
                {
                    selectedShape = shape;
                    Mouse.Capture(selectedShape);
                    selectedPointIndex = GetSelectedPoint(absoluteMouseLocation);
                    moveBehavior = MoveBehavior.MovingControlPoint;
                    SetShapeOpacity(selectedShape, selectedShapeOpacity);
                    Mouse.OverrideCursor = Cursors.SizeAll;

                    return true;
                }
            }
            else if (polygon != null && absoluteMouseLocation.IsPointInsidePolygon(polygon.Points))
            {
                selectedShape = shape;
                Mouse.Capture(selectedShape);
                selectedPointIndex = GetSelectedPoint(absoluteMouseLocation);
                moveBehavior = MoveBehavior.MovingSelectedShape;
                SetShapeOpacity(selectedShape, selectedShapeOpacity);
                Mouse.OverrideCursor = Cursors.SizeAll;

                return true;
            }

            return false;
        }

        /// <summary>
        /// For a control point, the nearest vertex is searched in its parent polygon, so the index
        /// refers to that polygon's point list. Other shapes give null.
        /// </summary>
        int? GetSelectedPoint(Point absoluteMouseLocation)
        {
            int? result = null;
            Polygon shape = null;
            if (selectedShape is Ellipse)
            {
                shape = ((EllipseShapeTag)selectedShape.GetValue(FrameworkElement.TagProperty)).Parent as Polygon;
            }
            else if (selectedShape is Polygon)
            {
                shape = selectedShape as Polygon;
            }

            if (shape != null)
            {
                result = absoluteMouseLocation.FindClosestPointIndex(shape.Points);
            }

            return result;
        }

        /// <summary>
        /// Removes every handle from the canvas and empties the list. Vertex positions are not
        /// affected.
        /// </summary>
        void RemoveControlPoints()
        {
            foreach (var point in selectedControlPoints)
            {
                Canvas.Children.Remove(point);
            }

            selectedControlPoints.Clear();
        }

        /// <summary>
        /// Draws a translucent green circle at the first point of a new drawing, made of 61 points
        /// from 0 to 360 degrees in 6-degree steps, so the last point repeats the first. The radius
        /// grows with image width: 512 or no image gives 10 pixels, and widths of at least 1024,
        /// 2048 and 4096 give 20, 30 and 40 pixels.
        /// </summary>
        public void AddStartingPointCircle(int centerX, int centerY)
        {
            SolidColorBrush brush = new SolidColorBrush(Brushes.Green.Color);
            brush.Opacity = 0.2;

            startingPointCircle = new Polygon()
            {
                Stroke = Brushes.Green,
                StrokeThickness = anchorBrushStrokeThinkness,
                Fill = brush
            };

            int radiusInPixels = 10;
            double imageWidth = 512;
            if (dataLoader != null && dataLoader.CurrentImage != null)
            {
                imageWidth = dataLoader.CurrentImage.Width;
                if (imageWidth >= 4096)
                {
                    radiusInPixels = 40;
                }
                else if (imageWidth >= 2048)
                {
                    radiusInPixels = 30;
                }
                else if (imageWidth >= 1024)
                {
                    radiusInPixels = 20;
                }
            }

            double radiansPerDegree = 0.01745329251994329;
            // Integer division halves the pixel value. For a 3000-pixel-wide image, 30 becomes a
            // radius of 15.
            double radius = radiusInPixels / 2;
            for (int angle = 0; angle <= 360; angle += 6)
            {
                double angleRad = radiansPerDegree * angle;
                double x = centerX + radius * Math.Cos(angleRad);
                double y = centerY + radius * Math.Sin(angleRad);
                startingPointCircle.Points.Add(new Point(x, y));
            }

            Canvas.Children.Add(startingPointCircle);

            ShapeTag shapeTag = new ShapeTag()
            {
                MoveX = 0,
                MoveY = 0,
                Type = ShapeHelper.ShapeTypes.StartingPoint,
                Label = 0,
            };

            startingPointCircle.SetValue(FrameworkElement.TagProperty, shapeTag);
        }

        /// <summary>
        /// The field still references the circle after removal, so IsStartingPointHit keeps testing
        /// its points.
        /// </summary>
        public void RemoveStartingPointCircle()
        {
            if (startingPointCircle != null)
            {
                Canvas.Children.Remove(startingPointCircle);
            }
        }

        public bool IsStartingPointHit(Point absoluteMouseLocation)
        {
            if ((startingPointCircle != null) && absoluteMouseLocation.IsPointInsidePolygon(startingPointCircle.Points))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places one numbered anchor circle until the device's keypoint count is reached. At the
        /// limit it switches to select mode instead. The circle's diameter is the device's keypoint
        /// diameter.
        /// </summary>
        void AddAnchorShape(int x, int y)
        {
            if (AnchorPoints >= SelectedDevice.Keypoints)
            {
                CurrentMode = ActionMode.Select;
                return;
            }

            int width = SelectedDevice.KeypointDiameter;
            int height = SelectedDevice.KeypointDiameter;
            var brush = new SolidColorBrush(Brushes.Orange.Color);
            brush.Opacity = 0.25;
            var polygon = new Polygon()
            {
                Stroke = Brushes.Orange,
                StrokeThickness = anchorBrushStrokeThinkness,
                Fill = brush
            };

            // Offset for the cursor position based on anchor point direction
            int center_x = 0, center_y = 0;
            // The cursor marks one edge of the circle depending on the direction. For example,
            // with diameter 15 and North, a click at (100,100) centres the circle at (100,107), so
            // the click lands on its top edge. Center places the circle on the click.
            switch (anchorPointDirection)
            {
                case ShapeHelper.AnchorPointDirection.None:
                case ShapeHelper.AnchorPointDirection.North:
                    center_x = x;
                    center_y = y + height / 2;
                    break;
                case ShapeHelper.AnchorPointDirection.South:
                    center_x = x;
                    center_y = y - height / 2;
                    break;
                case ShapeHelper.AnchorPointDirection.West:
                    center_x = x + width / 2;
                    center_y = y;
                    break;
                case ShapeHelper.AnchorPointDirection.East:
                    center_x = x - width / 2;
                    center_y = y;
                    break;
                case ShapeHelper.AnchorPointDirection.Center:
                    center_x = x;
                    center_y = y;
                    break;
                default:
                    center_x = x;
                    center_y = y + height / 2;
                    break;
            }

            double radiansPerDegree = 0.01745329251994329;
            double radius = width / 2;
            for (int angle = 0; angle <= 360; angle += 6)
            {
                double angleRad = radiansPerDegree * angle;
                double pX = center_x + radius * Math.Cos(angleRad);
                double pY = center_y + radius * Math.Sin(angleRad);
                polygon.Points.Add(new Point(pX, pY));
            }

            // The label text is the next anchor number. The count is incremented only after both
            // elements are added, so the tag's label equals that text.
            var annotation = GetAnnotationFromPolygon(polygon.Points, (AnchorPoints + 1).ToString());
            Canvas.Children.Add(polygon);
            Canvas.Children.Add(annotation);
            Panel.SetZIndex(polygon, Z_INDEX_ANCHOR_POINTS);
            Panel.SetZIndex(annotation, Z_INDEX_ANCHOR_POINTS);

            AnchorPoints++;
            ShapeTag shapeTag = new ShapeTag()
            {
                MoveX = 0,
                MoveY = 0,
                Type = ShapeHelper.ShapeTypes.AnchorPoint,
                Label = (uint)AnchorPoints,
                Annotation = annotation
            };

            polygon.SetValue(FrameworkElement.TagProperty, shapeTag);
        }

        /// <summary>
        /// Label stored on a new polygon. Project mode uses the Identifier of the device label
        /// whose name matches the selected segment. Folder mode uses the one-based position in the
        /// list, so the first segment is 1.
        /// </summary>
        uint GetSelectedSegmentLabel()
        {
            var toggle = new IOLFeatureToggle();
            if (toggle.FeatureEnabled)
            {
                // getting the ID from the label for use in annotation files
                var segment = (SegmentationData.DataLoaders.DataLoaderLabeling.Label)selectedDevice.DeviceSegments.First(x => x.Name == SelectedDeviceSegment.Name);
                return Convert.ToUInt32(segment.Identifier);
            }
            else
            {
                return Convert.ToUInt32(DeviceSegmentList.IndexOf(SelectedDeviceSegment) + 1);
            }
        }

        /// <summary>
        /// With a stylus, the outline width follows the pressure of the latest stylus point, times
        /// the base width and never below the minimum. For example, pressure 0.3 gives 0.3, which
        /// is raised to 0.5.
        /// </summary>
        void SetPenStrokeThickness(StylusDevice style)
        {
            if (style != null)
            {
                var stylusPoints = style.GetStylusPoints(style.Target);
                if (stylusPoints.Count > 0 && polygonPath != null)
                {
                    double strokeThickness = stylusPoints[stylusPoints.Count - 1].PressureFactor * brushStrokeThickness;
                    polygonPath.StrokeThickness = strokeThickness < brushStrokeThicknessMin ? brushStrokeThicknessMin : strokeThickness;
                }
            }
        }

        /// <summary>
        /// layer is one-based here (a label), and the brushes use it minus one as a segment index.
        /// For example, label 1 takes the first segment's colour. A null point list leaves the
        /// polygon empty so that points can be added while drawing.
        /// </summary>
        Polygon AddPolygonShape(ShapeHelper.ShapeTypes selectedItem, PointCollection points, int layer)
        {
            Brush strokeBrush = GetStrokeBrush(selectedItem, layer - 1);
            Brush fillBrush = GetFillBrush(selectedItem, layer - 1);
            var polygon = new Polygon()
            {
                Stroke = strokeBrush,
                StrokeThickness = brushStrokeThickness,
                StrokeEndLineCap = PenLineCap.Square,
                Fill = fillBrush,
                StrokeLineJoin = PenLineJoin.Round
            };
            if (points != null)
            {
                polygon.Points = points;
            }

            Canvas.Children.Add(polygon);
            // Holes share one fixed z-index above all ordinary polygons, while each ordinary
            // polygon takes the next z-index.
            if (selectedItem == ShapeHelper.ShapeTypes.PolygonHole)
            {
                Panel.SetZIndex(polygon, Z_INDEX_EXCLUDING_LASSO);
            }
            else
            {
                Panel.SetZIndex(polygon, currentZIndex);
                currentZIndex++;
            }

            return polygon;
        }

        /// <summary>
        /// Outline colour: the segment colour at the given zero-based index, grey #676767 when the
        /// index is past the device's segments, black for holes, and orange for any other shape
        /// type.
        /// </summary>
        Brush GetStrokeBrush(ShapeHelper.ShapeTypes selectedItem, int layer)
        {
            switch (selectedItem)
            {
                case ShapeHelper.ShapeTypes.Polygon:
                {
                    if (layer < selectedDevice.DeviceSegments?.Count)
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFrom(selectedDevice.DeviceSegments[layer].Color);
                    }
                    else
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#676767");
                    }
                }
                case ShapeHelper.ShapeTypes.PolygonHole:
                {
                    return Brushes.Black;
                }
                default:
                {
                    return Brushes.Orange;
                }
            }
        }

        /// <summary>
        /// Fills are clones of the outline brush, so lowering the opacity to 0.25 leaves the
        /// outline opaque. Cloning also gives a modifiable copy of the frozen shared Brushes
        /// instances. Holes use a half-transparent checkerboard.
        /// </summary>
        Brush GetFillBrush(ShapeHelper.ShapeTypes selectedItem, int layer)
        {
            Brush result;

            switch (selectedItem)
            {
                case ShapeHelper.ShapeTypes.Polygon:
                {
                    result = GetStrokeBrush(selectedItem, layer).Clone();
                    result.Opacity = 0.25;
                    break;
                }
                case ShapeHelper.ShapeTypes.PolygonHole:
                {
                    result = BrushUtils.createCheckerboardBrush();
                    result.Opacity = 0.5;
                    break;
                }
                default:
                {
                    result = GetStrokeBrush(selectedItem, layer).Clone();
                    result.Opacity = 0.25;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Zero-based segment index for drawing and brushing modes, or -1 for holes and erasing.
        /// Select and CreateAnchor throw, and CreatePolygonShape catches that exception.
        /// </summary>
        int GetLayer()
        {
            int layer;
            if (CurrentMode == ActionMode.CreatePolygon || CurrentMode == ActionMode.Brush)
            {
                layer = DeviceSegmentList.IndexOf(SelectedDeviceSegment);
            }
            else if (CurrentMode == ActionMode.ExcludingLasso || CurrentMode == ActionMode.Erase)
            {
                layer = -1;
            }
            else
            {
                throw new Exception("Unexpected action mode");
            }

            return layer;
        }

        /// <summary>
        /// In select mode the type follows the sign of the layer, which lets DrawEllipse colour
        /// handles of holes and ordinary polygons differently. Brush, Erase and CreateAnchor throw.
        /// </summary>
        ShapeHelper.ShapeTypes GetShapeType(int layer)
        {
            ShapeHelper.ShapeTypes selectedItem;
            if (CurrentMode == ActionMode.CreatePolygon)
            {
                selectedItem = ShapeHelper.ShapeTypes.Polygon;
            }
            else if (CurrentMode == ActionMode.ExcludingLasso)
            {
                selectedItem = ShapeHelper.ShapeTypes.PolygonHole;
            }
            else if (CurrentMode == ActionMode.Select)
            {
                if (layer < 0)
                {
                    selectedItem = ShapeHelper.ShapeTypes.PolygonHole;
                }
                else
                {
                    selectedItem = ShapeHelper.ShapeTypes.Polygon;
                }
            }
            else
            {
                throw new Exception("Unexpected action mode");
            }

            return selectedItem;
        }

        /// <summary>
        /// The tag's label minus one gives the layer, so a hole's label 0 gives -1 and black
        /// handles. The handle is three times the outline width, centred on the vertex, and placed
        /// at the control-point z-index.
        /// </summary>
        Ellipse DrawEllipse(Point position, ShapeTag tag)
        {
            int layer = (int)tag.Label - 1;
            Brush strokeBrush = GetStrokeBrush(GetShapeType(layer), layer);
            Ellipse ellipse = new Ellipse();
            ellipse.Stroke = strokeBrush;
            ellipse.Fill = Brushes.White;

            ellipse.StrokeThickness = brushStrokeThickness / 3;
            ellipse.VerticalAlignment = VerticalAlignment.Center;

            ellipse.Width = brushStrokeThickness * 3;
            ellipse.Height = brushStrokeThickness * 3;

            Canvas.Children.Add(ellipse);
            Panel.SetZIndex(ellipse, Z_INDEX_CONTROL_POINTS);

            Canvas.SetLeft(ellipse, position.X - ellipse.Width / 2);
            Canvas.SetTop(ellipse, position.Y - ellipse.Height / 2);
            ellipse.SetValue(FrameworkElement.TagProperty, tag);

            return ellipse;
        }

        /// <summary>
        /// Creates one handle per vertex except the final one, which DrawingCompleted adds as a
        /// copy of the first to close the ring. Anchors get no handles.
        /// </summary>
        void addControlPointsToSelection()
        {
            if (selectedShape is Polygon polygon)
            {
                ShapeTag selectedShapeTag = (ShapeTag)polygon.Tag;

                if (selectedShapeTag.Type != ShapeHelper.ShapeTypes.AnchorPoint)
                {
                    for (int i = 0; i < (polygon.Points.Count - 1); i++)
                    {
                        var tag = new EllipseShapeTag()
                        {
                            MoveX = 0,
                            MoveY = 0,
                            Type = ShapeHelper.ShapeTypes.ControlPoint,
                            Label = selectedShapeTag.Label,
                            Parent = polygon
                        };

                        Ellipse controlPoint = DrawEllipse(polygon.Points[i], tag);
                        selectedControlPoints.Add(controlPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the viewer ends an unfinished lasso, dropping the rubber-band point that follows
        /// the mouse. A brush or eraser stroke is stopped without changing the mode.
        /// </summary>
        public void OnViewerMouseLeave(object sender, MouseEventArgs e)
        {
            if (CurrentMode == ActionMode.CreatePolygon || CurrentMode == ActionMode.ExcludingLasso)
            {
                RemoveLastShapePoint();
                DrawingCompleted();
                Mouse.OverrideCursor = null;
            }

            if (CurrentMode == ActionMode.Brush || CurrentMode == ActionMode.Erase)
            {
                moveBehavior = MoveBehavior.None;
                Mouse.OverrideCursor = null;
            }
        }

        public void OnViewerMouseEnter(object sender, MouseEventArgs e)
        {
            SetCursor(CurrentMode);
        }

        /// <summary>
        /// Starts a new empty polygon for the current mode and puts moveBehavior in DrawingShape.
        /// An unexpected mode is shown in a message box and falls back to layer -1 or type None
        /// instead of throwing. Holes get label 0, and other shapes get the selected segment's
        /// label.
        /// </summary>
        public void CreatePolygonShape(Point absoluteMouseLocation)
        {
            int layer;

            try
            {
                layer = GetLayer();
            }
            catch (Exception ex)
            {
                layer = -1;
                System.Windows.MessageBox.Show(ex.Message);
            }

            ShapeHelper.ShapeTypes selectedItem;
            try
            {
                selectedItem = GetShapeType(layer);
            }
            catch (Exception exception)
            {
                selectedItem = ShapeHelper.ShapeTypes.None;
                System.Windows.MessageBox.Show(exception.Message);
            }

            // layer + 1 turns the zero-based index back into the one-based value AddPolygonShape
            // expects.
            polygonPath = AddPolygonShape(selectedItem, null, layer + 1);
            moveBehavior = MoveBehavior.DrawingShape;

            ShapeTag tag = new ShapeTag()
            {
                MoveX = 0,
                MoveY = 0,
                Type = selectedItem,
                Label = selectedItem == ShapeHelper.ShapeTypes.PolygonHole ? 0 : GetSelectedSegmentLabel()
            };

            polygonPath.SetValue(FrameworkElement.TagProperty, tag);

            startingLocation = absoluteMouseLocation;
        }

        public void CreateAnchorShape(Point absoluteMouseLocation)
        {
            AddAnchorShape(
                (int)absoluteMouseLocation.X,
                (int)absoluteMouseLocation.Y);
        }

        /// <summary>
        /// Restores the full opacity of the previous selection, including the parent polygon of a
        /// previously selected handle, then hit-tests and dims the new selection. Handles are
        /// rebuilt only when the selection changes to something other than a handle, so grabbing a
        /// handle keeps the existing set.
        /// </summary>
        public void SelectShape(Point absoluteMouseLocation)
        {
            Shape oldShape = selectedShape as Shape;
            if (selectedShape != null)
            {
                SetShapeOpacity(selectedShape, unselectedShapeOpacity);
                if (oldShape is Ellipse oldEllipse)
                {
                    var tag = (EllipseShapeTag)oldEllipse.GetValue(FrameworkElement.TagProperty);
                    SetShapeOpacity(tag.Parent, unselectedShapeOpacity);
                }
            }
            else
            {
                moveBehavior = MoveBehavior.None;
            }

            SelectShapeByType(absoluteMouseLocation);
            Shape newShape = selectedShape as Shape;
            if (selectedShape != null)
            {
                SetShapeOpacity(selectedShape, selectedShapeOpacity);
                if (newShape is Ellipse ellipse)
                {
                    var tag = (EllipseShapeTag)ellipse.GetValue(FrameworkElement.TagProperty);
                    SetShapeOpacity(tag.Parent, selectedShapeOpacity);
                }
            }

            if (oldShape != newShape && !(selectedShape is Ellipse))
            {
                RemoveControlPoints();
                addControlPointsToSelection();
            }

            startingLocation = absoluteMouseLocation;
        }

        /// <summary>
        /// Rubber band: the last vertex follows the mouse until DrawShape adds a fixed point.
        /// </summary>
        public void DrawStraighLine(StylusDevice style, Point absoluteMouseLocation)
        {
            SetPenStrokeThickness(style);
            if (polygonPath != null && polygonPath.Points.Count > 0)
            {
                polygonPath.Points[polygonPath.Points.Count - 1] = absoluteMouseLocation;
            }
        }

        public void DrawShape(StylusDevice style, Point absoluteMouseLocation)
        {
            SetPenStrokeThickness(style);
            SetShapeOpacity(polygonPath, selectedShapeOpacity);
            polygonPath.Points.Add(absoluteMouseLocation);
            startingLocation = absoluteMouseLocation;
        }

        /// <summary>
        /// Always keeps at least one point, so an unfinished polygon is never left empty by undo.
        /// </summary>
        public void RemoveLastShapePoint()
        {
            if (polygonPath?.Points.Count > 1)
            {
                polygonPath.Points.RemoveAt(polygonPath.Points.Count - 1);
            }
        }

        /// <summary>
        /// Moves the selected polygon, its handles and any anchor label by the distance since the
        /// last call. For example, a start of (10,10) and a mouse at (13,8) shift everything by
        /// (3,-2), then the start is updated, so each call applies only the new movement.
        /// </summary>
        public void MoveShape(Point absoluteMouseLocation)
        {
            if (selectedShape is Polygon polygon)
            {
                double moveX = absoluteMouseLocation.X - startingLocation.X;
                double moveY = absoluteMouseLocation.Y - startingLocation.Y;
                for (int i = 0; i < selectedControlPoints.Count; i++)
                {
                    Ellipse controlPoint = selectedControlPoints[i];
                    Canvas.SetLeft(controlPoint, Canvas.GetLeft(controlPoint) + moveX);
                    Canvas.SetTop(controlPoint, Canvas.GetTop(controlPoint) + moveY);
                }

                polygon.Points = polygon.Points.ShiftPointCollection(moveX, moveY);
                var tag = (ShapeTag)polygon.GetValue(FrameworkElement.TagProperty);
                if (tag.Type == ShapeHelper.ShapeTypes.AnchorPoint && tag.Annotation != null)
                {
                    tag.Annotation.RenderTransform = new TranslateTransform()
                    {
                        X = ((TranslateTransform)tag.Annotation.RenderTransform).X + moveX,
                        Y = ((TranslateTransform)tag.Annotation.RenderTransform).Y + moveY
                    };
                }

                startingLocation.X = absoluteMouseLocation.X;
                startingLocation.Y = absoluteMouseLocation.Y;
            }
        }

        /// <summary>
        /// Moves one vertex of the given polygon, or of the selection if none is given. Anchors are
        /// never reshaped. The first and last points are duplicates that close the ring, so moving
        /// either one moves both.
        /// </summary>
        public void MoveSelectedPoint(Point absoluteMouseLocation, UIElement shape = null)
        {
            if (selectedPointIndex != null)
            {
                if (shape == null)
                {
                    shape = selectedShape;
                }

                if (shape is Polygon polygon &&
                    ((ShapeTag)polygon.GetValue(FrameworkElement.TagProperty)).Type !=
                    ShapeHelper.ShapeTypes.AnchorPoint)
                {
                    polygon.Points[(int)selectedPointIndex] =
                        new Point(absoluteMouseLocation.X, absoluteMouseLocation.Y);
                    if (selectedPointIndex == 0)
                    {
                        polygon.Points[polygon.Points.Count - 1] =
                            new Point(absoluteMouseLocation.X, absoluteMouseLocation.Y);
                    }

                    if (selectedPointIndex == polygon.Points.Count - 1)
                    {
                        polygon.Points[0] = new Point(absoluteMouseLocation.X, absoluteMouseLocation.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the handle at the nearest-vertex index and the matching vertex of its parent
        /// polygon.
        /// </summary>
        public void MoveSelectedControlPoint(Point absoluteMouseLocation)
        {
            Ellipse ellipse = selectedControlPoints[(int)selectedPointIndex];
            EllipseShapeTag tag = (EllipseShapeTag)ellipse.GetValue(FrameworkElement.TagProperty);
            Canvas.SetLeft(ellipse, absoluteMouseLocation.X - ellipse.Width / 2);
            Canvas.SetTop(ellipse, absoluteMouseLocation.Y - ellipse.Height / 2);
            MoveSelectedPoint(absoluteMouseLocation, tag.Parent);
        }

        /// <summary>
        /// Ends a drag by releasing mouse capture. An unfinished drawing keeps its state. Once the
        /// device's keypoint count has been reached in anchor mode, it returns to the default mode
        /// and clears all anchor counters.
        /// </summary>
        public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e, Point absoluteMouseLocation)
        {
            switch (moveBehavior)
            {
                case MoveBehavior.MovingSelectedShape:
                case MoveBehavior.MovingControlPoint:
                {
                        selectedShape?.ReleaseMouseCapture();
                        Mouse.OverrideCursor = null;
                        break;
                }
            }

            if (moveBehavior != MoveBehavior.DrawingShape)
            {
                moveBehavior = MoveBehavior.None;
                if (CurrentMode == ActionMode.CreateAnchor && AnchorPoints >= SelectedDevice.Keypoints)
                {
                    CurrentMode = DefaultMode;
                    SelectedAnchorPoint = 0;
                    AnchorPoints = 0;
                    IsContinueAddingChecked = false;
                }
            }
        }

        /// <summary>
        /// Closes the polygon being drawn: the points are simplified, and the first point is
        /// appended when at least three remain. A shape still under three points is removed with a
        /// warning. Otherwise it becomes the selection and gets handles.
        /// </summary>
        public void DrawingCompleted()
        {
            HasLeftMouseButtonBeenClicked = false;
            if (moveBehavior == MoveBehavior.DrawingShape)
            {
                if (polygonPath.Points.Count >= MinimumPointsInPolygon)
                {
                    polygonPath.Points =
                        polygonPath.Points.ApproximateCurve(polygonAproximationError);
                    polygonPath.Points.Add(polygonPath.Points[0]);
                }

                // Checked after closing, so a 3-point stroke that simplifies to 2 points is
                // discarded, while a closed triangle has 4 points and is kept.
                if (polygonPath.Points.Count < MinimumPointsInPolygon)
                {
                    Canvas.Children.Remove(polygonPath);
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning,
                        "Not enough points to create segment."));
                }

                if (selectedShape != null)
                {
                    SetShapeOpacity(selectedShape, unselectedShapeOpacity);
                }

                if (selectedShape != polygonPath)
                {
                    RemoveControlPoints();
                }

                // a removed polygon is not selected
                selectedShape = polygonPath.Points.Count < MinimumPointsInPolygon ? null : polygonPath;
                addControlPointsToSelection();

                SetShapeOpacity(polygonPath, selectedShapeOpacity);
                polygonPath = null;
            }

            moveBehavior = MoveBehavior.None;
            // Any polygon on the canvas, including anchors, marks the image as having changes to
            // rasterize.
            if (Canvas != null && Canvas.Children.OfType<Polygon>().Count() > 0)
            {
                IsRasterizeEnabled = true;
            }

            if (CurrentMode == ActionMode.CreateAnchor && AnchorPoints >= SelectedDevice.Keypoints)
            {
                CurrentMode = DefaultMode;
            }

            RemoveStartingPointCircle();
        }

        void SetShapeOpacity(UIElement shape, double opacity)
        {
            shape.Opacity = opacity;
        }
        #endregion

        #region Shortcut key events
        /// <summary>
        /// Keyboard shortcuts. Tool keys F3 to F5 depend on the labeler UI toggle: with it off, F3
        /// places anchors and F4 and F5 do nothing.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs eventArgs)
        {
            if (!ProjectReady && eventArgs.Key != Key.F1)
            {
                //No Shortcut Keys are enabled until the project is ready to work with except the Help key for user manual
                return;
            }
            switch (eventArgs.Key)
            {
                case Key.F1:
                    {
                        Messenger.Default.Send(new HelpEvent()
                        {
                            Topic = ""
                        });
                    }
                    break;
                case Key.Escape:
                    {
                        PanAndZoomMode();
                    }
                    break;
                case Key.F2:
                    {
                        PolygonMask();
                    }
                    break;
                case Key.F3:
                    {
                        LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                        if (toggle.FeatureEnabled)
                        {
                            ExcludingLasso();
                        }
                        else
                        {
                            Anchor1();
                        }
                    }
                    break;
                case Key.F4:
                    {
                        LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                        if (toggle.FeatureEnabled)
                        {
                            ActivateBrush();
                        }
                    }
                    break;
                case Key.F5:
                    {
                        LabelerUiFeatureToggle toggle = new LabelerUiFeatureToggle();
                        if (toggle.FeatureEnabled)
                        {
                            ActivateEraser();
                        }
                    }
                    break;
                // Ctrl+S rasterizes only when changes are pending and no drag or drawing is in
                // progress.
                case Key.S:
                    if (Keyboard.Modifiers == ModifierKeys.Control && IsRasterizeEnabled &&
                        CurrentBehavior == MoveBehavior.None)
                    {
                        RasterizeImage();
                    }

                    break;
                case Key.Space:
                    FitImageToView();
                    break;
                case Key.OemPlus:
                case Key.Add:
                    {
                        Utilities.Zoom.ZoomLevel(Canvas, 1);
                    }
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    {
                        Utilities.Zoom.ZoomLevel(Canvas, -1);
                    }
                    break;
                // Cycles segments with wraparound. With 3 segments, PageDown from index 2 gives 3,
                // which is past the last index, so selection goes back to 0. PageUp from 0 goes to
                // 2.
                case Key.PageDown:
                {
                        int segmentIndex = DeviceSegmentList.IndexOf(SelectedDeviceSegment);
                        segmentIndex++;
                        if (segmentIndex > (selectedDevice.DeviceSegments.Count - 1))
                        {
                            segmentIndex = 0;
                        }

                        SelectedDeviceSegment = DeviceSegmentList[segmentIndex];
                    }
                    break;
                case Key.PageUp:
                    {
                        int segmentIndex = DeviceSegmentList.IndexOf(SelectedDeviceSegment);
                        segmentIndex--;
                        if (segmentIndex < 0)
                        {
                            segmentIndex = (selectedDevice.DeviceSegments.Count - 1);
                        }

                        SelectedDeviceSegment = DeviceSegmentList[segmentIndex];
                    }
                    break;
                case Key.Delete:
                    {
                        Delete();
                    }
                    break;
                case Key.Right:
                    {
                        NextImage();
                    }
                    break;
                case Key.Left:
                    {
                        PreviousImage();
                    }
                    break;
                // Ctrl+Q runs the close-time save before closing the main window.
                case Key.Q:
                    {
                        if (eventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            Window_Closed();
                            Application.Current.MainWindow.Close();
                        }
                    }
                    break;
                // Ctrl+Z removes the last point only while drawing a polygon, and never the only
                // point.
                case Key.Z:
                    {
                        if (eventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            if (CurrentMode == ActionMode.CreatePolygon)
                            {
                                RemoveLastShapePoint();
                            }
                        }
                    }
                    break;
                default:
                    {
                        // Do nothing
                    }
                    break;
            }
        }

        /// <summary>
        /// Fits canvas child 0, the image viewer, to the view. The as-cast gives null if that child
        /// is something else.
        /// </summary>
        private void FitImageToView()
        {
            if (Canvas != null && Canvas.Children.Count > 0)
            {
                ImageViewerUserControl image = Canvas.Children[0] as ImageViewerUserControl;
                Utilities.Zoom.ZoomAndPanToFit(Canvas, image);
            }
        }

        /// <summary>
        /// Converts a view position to image pixels by undoing the zoom translation and then the
        /// scale. For example, scale 2 and translate 100 turn mouse X 300 into (300 - 100) / 2 =
        /// 100. The result is truncated to whole pixels.
        /// </summary>
        public Point GetAbsolutePosition(UIElement child, Point mouseLocation)
        {
            ScaleTransform scale = Utilities.Zoom.GetScaleTransform(child);
            TranslateTransform translate = Utilities.Zoom.GetTranslateTransform(child);
            double invertScaleX = 1.0 / scale.ScaleX,
                   invertScaleY = 1.0 / scale.ScaleY;
            int imageX = (int)(mouseLocation.X * invertScaleX - translate.X * invertScaleX);
            int imageY = (int)(mouseLocation.Y * invertScaleY - translate.Y * invertScaleY);

            return new Point(imageX, imageY);
        }
        #endregion

        #region IOL Functionality
        /// <summary>
        /// Paints a disc of BrushRadius with the selected label into the current label image. Brush
        /// mode writes the segment index plus one, and erase mode writes 0 because its layer is -1.
        /// A missing label image is created empty first and handed to the viewer.
        /// </summary>
        public void ApplyBrush(Point absoluteMouseLocation)
        {
            moveBehavior = MoveBehavior.ApplyingBrush;
            byte selectedLabel = Convert.ToByte(GetLayer() + 1);
            DataLoaderIol iolDataLoader = dataLoader as DataLoaderIol;
            if (iolDataLoader.CurrentLabel == null)
            {
                iolDataLoader.CreateEmptyLabel();
                ImageViewerVM.CurrentLabelRawData = ((SegmentationData.DataLoaders.DataLoaderLabeling.Image)iolDataLoader.CurrentLabel).Source;
            }

            iolDataLoader.CurrentLabel.WritePixels(Convert.ToInt32(absoluteMouseLocation.X), Convert.ToInt32(absoluteMouseLocation.Y), BrushRadius, selectedLabel);
            IsRasterizeEnabled = true;
        }

        /// <summary>
        /// The brush preview shows the segment colour as a hollow outline. The eraser preview is a
        /// black outline with a half-transparent checkerboard, the same look as exclusion holes.
        /// </summary>
        private void UpdateBrushPreviewColor()
        {
            if (CurrentMode == ActionMode.Brush)
            {
                BrushPreview = (SolidColorBrush)new BrushConverter().ConvertFrom(SelectedDeviceSegment.Color);
                BrushFill = Brushes.Transparent;
            }
            else
            {
                BrushPreview = Brushes.Black;
                BrushFill = BrushUtils.createCheckerboardBrush();
                BrushFill.Opacity = 0.5;
            }
        }
        #endregion

        #region Rasterization
        /// <summary>
        /// Saves first and stops if the loader rejects the shapes. The vector shapes are then
        /// removed from the canvas, and the viewer shows the rasterized result. Project mode uses
        /// the label data. Folder mode reselects the current image through its zero-based index.
        /// </summary>
        void RasterizeImage()
        {
            if (!SaveAnnotations())
            {
                return;
            }

            CleanShapes();

            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (toggle.FeatureEnabled)
            {
                ImageViewerVM.CurrentLabelRawData = ((DataLoaderIol)dataLoader).CurrentLabelData;
                Messenger.Default.Send(new RasterizationEvent());
            }
            else
            {
                dataLoader.SelectImage(currentImageIndex - 1);
            }
        }

        /// <summary>
        /// Keeps the first two canvas children (the image viewer and the child at index 1) and
        /// removes every annotation, handle and helper above them.
        /// </summary>
        private void CleanShapes()
        {
            Canvas.Children.RemoveRange(2, Canvas.Children.Count - 2);
        }

        private void PanAndZoomMode()
        {
            CurrentMode = ActionMode.Select;

            IsContinueAddingChecked = false;
            SelectedAnchorPoint = 0;
        }

        /// <summary>
        /// Ends any unfinished drawing, dropping its rubber-band point, and leaves the canvas in
        /// select mode with the anchor options cleared.
        /// </summary>
        private void Selection()
        {
            PanAndZoomMode();

            RemoveLastShapePoint();

            DrawingCompleted();

            CurrentMode = ActionMode.Select;
        }

        private void PolygonMask()
        {
            CurrentMode = ActionMode.CreatePolygon;
        }

        private void ExcludingLasso()
        {
            CurrentMode = ActionMode.ExcludingLasso;
        }

        private void ActivateBrush()
        {
            CurrentMode = ActionMode.Brush;
        }

        private void ActivateEraser()
        {
            CurrentMode = ActionMode.Erase;
        }

        /// <summary>
        /// Enters anchor mode with centred placement. Without continue-adding, numbering restarts
        /// at 1. With it and a selected anchor, numbering continues after that anchor; for example,
        /// selected anchor 2 makes the next one 3. If no more anchors are allowed, it returns to
        /// select mode with a notice.
        /// </summary>
        private void Anchor1()
        {
            CurrentMode = ActionMode.CreateAnchor;
            anchorPointDirection = ShapeHelper.AnchorPointDirection.Center;

            if (!IsContinueAddingChecked)
            {
                AnchorPoints = 0;
            }
            else if (SelectedAnchorPoint > 0 && IsContinueAddingChecked)
            {
                AnchorPoints = SelectedAnchorPoint;
            }

            if (AnchorPoints >= SelectedDevice.Keypoints)
            {
                CurrentMode = ActionMode.Select;
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "All of the necessary anchor points have been placed for this device type."));
            }
        }

        /// <summary>
        /// Deletes the selected polygon together with its handles and anchor label, or a single
        /// vertex when a handle is selected. The selection is cleared afterwards.
        /// </summary>
        private void Delete()
        {
            if (selectedShape == null)
            {
                return;
            }

            if (selectedShape is Polygon shape)
            {
                ShapeTag tag = (ShapeTag)shape.Tag;
                if (tag.Annotation != null)
                {
                    Canvas.Children.Remove(tag.Annotation);
                }

                RemoveControlPoints();
                Canvas.Children.Remove(shape);
            }
            else if (selectedShape is Ellipse dot)
            {
                ShapeTag tag = (ShapeTag)dot.GetValue(FrameworkElement.TagProperty);
                Polygon polygon = ((EllipseShapeTag)tag).Parent as Polygon;

                // First and last vertices are equal, so removing that value twice drops both. For
                // example, [A,B,C,D,A] becomes [B,C,D], and B is appended to close it again as
                // [B,C,D,B].
                if (selectedPointIndex == 0 || selectedPointIndex == polygon.Points.Count - 1)
                {
                    var first = polygon.Points.First();
                    polygon.Points.Remove(first);
                    polygon.Points.Remove(first);
                    if (polygon.Points.Count > 0)
                    {
                        polygon.Points.Add(polygon.Points.First());
                    }
                }
                else
                {
                    polygon.Points.Remove(polygon.Points[(int)selectedPointIndex]);
                }

                selectedControlPoints.Remove(dot);
                Canvas.Children.Remove(dot);
            }

            selectedShape = null;
            SelectedAnchorPoint = 0;
        }

        /// <summary>
        /// Saves every canvas polygon with at least three points, anchors included, together with
        /// its tag data, to the current image's JSON file.
        /// </summary>
        private void SerializeShapes()
        {
            var polygons = Canvas.Children.OfType<Polygon>();
            var polygonList = polygons.Where(polygon => polygon.Points.Count >= MinimumPointsInPolygon).Select(
                polygon =>
                {
                    var shapeTag = (ShapeTag)polygon.GetValue(FrameworkElement.TagProperty);
                    return new PolygonShape()
                    {
                        Points = polygon.Points,
                        Type = shapeTag.Type,
                        Label = shapeTag.Label,
                        MoveX = shapeTag.MoveX,
                        MoveY = shapeTag.MoveY
                    };
                }).ToList();

            Serialize(polygonList);
        }

        /// <summary>
        /// Clears the annotations and rebuilds shapes from the current image's JSON file. The load
        /// order sets the z-order: ordinary shapes with lower labels are added later and so get
        /// higher z-indexes. Anchors come last and get labels and the fixed anchor z-index.
        /// </summary>
        private void DeserializeShapes()
        {
            CleanShapes();
            List<PolygonShape> polygonList = (List<PolygonShape>)Deserialize();
            if (polygonList != null)
            {
                foreach (PolygonShape poly in polygonList)
                {
                    var polygon = AddPolygonShape(
                        poly.Type,
                        poly.Points,
                        (int)poly.Label);
                    // Any stored offset is applied as a render transform, and the points
                    // themselves stay unchanged.
                    polygon.RenderTransform = new TranslateTransform() { X = poly.MoveX, Y = poly.MoveY };
                    ShapeTag tag = new ShapeTag()
                    {
                        MoveX = poly.MoveX,
                        MoveY = poly.MoveY,
                        Type = poly.Type,
                        Label = poly.Label,
                    };
                    if (poly.Type == ShapeHelper.ShapeTypes.AnchorPoint)
                    {
                        var annotation = GetAnnotationFromPolygon(poly.Points, poly.Label.ToString());
                        AddAnnotation(tag, annotation);
                        Panel.SetZIndex(polygon, Z_INDEX_ANCHOR_POINTS);
                        Panel.SetZIndex(annotation, Z_INDEX_ANCHOR_POINTS);
                    }

                    polygon.SetValue(FrameworkElement.TagProperty, tag);
                }
            }
        }

        private void AddAnnotation(ShapeTag shapeTag, UIElement annotation)
        {
            shapeTag.Annotation = annotation;
            Canvas.Children.Add(annotation);
        }

        /// <summary>
        /// Places the label text at the right edge of the points' bounding box, vertically centred,
        /// using an OpenCV bounding rectangle.
        /// </summary>
        private UIElement GetAnnotationFromPolygon(PointCollection points, string label)
        {
            OpenCvSharp.Rect boundingRect = OpenCvSharp.Cv2.BoundingRect(points.Select(p => new OpenCvSharp.Point(p.X, p.Y)));
            int x = boundingRect.Right;
            int y = boundingRect.Top + boundingRect.Height / 2;
            return new TextBlock()
            {
                Text = label,
                Background = Brushes.Transparent,
                Foreground = Brushes.Orange,
                RenderTransform = new TranslateTransform() { X = x, Y = y }
            };
        }

        /// <summary>
        /// Writes the object as indented JSON next to the current image. With no image name,
        /// nothing is written. Write errors become notifications instead of exceptions.
        /// </summary>
        public void Serialize(object obj)
        {
            try
            {
                string fileName = GetJsonFileName();
                if (!string.IsNullOrEmpty(fileName))
                {
                    var jsonString = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(fileName, jsonString);
                }
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }
        }

        /// <summary>
        /// Returns null when there is no file for the current image or reading fails. Otherwise the
        /// list comes back sorted by the anchor flag, non-anchors first, and, because LINQ OrderBy
        /// is stable, by descending label within each group.
        /// </summary>
        public object Deserialize()
        {
            try
            {
                string fileName = GetJsonFileName();
                if (!File.Exists(fileName))
                {
                    return null;
                }

                var serializer = new JsonSerializer();
                using (StreamReader r = new StreamReader(fileName))
                {
                    using (JsonTextReader reader = new JsonTextReader(r))
                    {
                        string jsonData = serializer.Deserialize(reader).ToString();
                        return JsonConvert.DeserializeObject<List<PolygonShape>>(jsonData)
                            .OrderByDescending(x => x.Label)
                            .OrderBy(x => x.Type == ShapeHelper.ShapeTypes.AnchorPoint)
                            .ToList();
                    }
                }
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }

            return null;
        }

        /// <summary>
        /// Returns an empty name when no image is shown. Deserialize then finds no file, and
        /// Serialize writes nothing.
        /// </summary>
        private string GetJsonFileName()
        {
            if (CurrentImageName == null)
            {
                return "";
            }

            return FileUtils.GetJsonFileName(CurrentImageName);
        }
        #endregion

        /// <summary>
        /// Shows the shared loading panel, runs project synchronization on a worker task, and then
        /// raises ProjectReadyEvent with the current series so the project is reloaded. In folder
        /// mode nothing is synchronized, but the done message still appears. After any outcome,
        /// shortcut keys are enabled again and the panel hides two seconds later.
        /// </summary>
        private async void SynchronizeProject()
        {
            var loadVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<LoadingAreaViewModel>();
            loadVM.LoadingVisibility = Visibility.Visible;
            IsSynchronizeDone = false;
            loadVM.LoadingMessage = "Synchronizing the data collection, please wait...";
            try
            {
                if (dataLoader is DataLoaderIol dataLoaderIol)
                {
                    IProject currentProject = dataLoaderIol.GetCurrentProject();
                    if (currentProject != null)
                    {
                        var browser = new ProjectBrowser();
                        await Task.Run(() => browser.SynchronizeProject(currentProject.Path, loadVM));
                        Messenger.Default.Send(new ProjectReadyEvent()
                        {
                            ProjectPath = currentProject.Path,
                            SelectedSeries = currentProject.CurrentSeries.Name
                        });
                    }
                }
                loadVM.LoadingMessage = "Synchronization done";
            }
            catch (Exception e)
            {
                loadVM.LoadingMessage = "";
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }
            IsSynchronizeDone = true;
            await Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(t =>
                {
                    loadVM.LoadingMessage = "";
                    loadVM.LoadingVisibility = Visibility.Hidden;
                });
        }

        #region Image change

        /// <summary>
        /// Ends any drawing, saves and moves one image back, then returns to polygon mode with
        /// keyboard focus on the canvas. The index passed is one-based.
        /// </summary>
        private void PreviousImage()
        {
            Selection();
            SelectImage(CurrentImageIndex - 1);
            CurrentMode = DefaultMode;
            Canvas.Focus();
        }

        private void NextImage()
        {
            Selection();
            SelectImage(CurrentImageIndex + 1);
            CurrentMode = DefaultMode;
            Canvas.Focus();
        }

        /// <summary>
        /// Saves the current image's annotations before switching. index is one-based, so
        /// SelectImage(1) asks the loader for image 0.
        /// </summary>
        public void SelectImage(int index)
        {
            SaveData();
            dataLoader.SelectImage(index - 1);
        }

        /// <summary>
        /// Saves while ignoring whether rasterizing succeeded, unlike RasterizeImage.
        /// </summary>
        private void SaveData()
        {
            SaveAnnotations();
            
        }
        #endregion

        #region Save as Annotations
        /// <summary>
        /// Removes the vertex handles, writes the shape JSON in folder mode, and gives every canvas
        /// polygon to the loader to rasterize. It returns false, with pending changes still
        /// flagged, if the loader rejects them.
        /// </summary>
        private bool SaveAnnotations()
        {
            RemoveControlPoints();

            IOLFeatureToggle toggle = new IOLFeatureToggle();
            if (!toggle.FeatureEnabled)
            {
                SerializeShapes();
            }

            List<SegmentationData.Containers.SegShape> Annotations = SetupAnnotations();

            if (!dataLoader.RasterizeShapes(Annotations))
            {
                return false;
            }

            IsRasterizeEnabled = false;
            return true;
        }

        /// <summary>
        /// Turns each tagged canvas polygon, including holes with label 0 and anchors, into a
        /// SegShape holding one point ring. Polygons without a tag are skipped with a warning.
        /// </summary>
        private List<SegmentationData.Containers.SegShape> SetupAnnotations()
        {
            var annotations = new List<SegmentationData.Containers.SegShape>();
            foreach (var shape in Canvas.Children.OfType<Polygon>())
            {
                ShapeTag shapeTag = ((ShapeTag)shape.GetValue(FrameworkElement.TagProperty));
                bool isAnchor = (shapeTag?.Type == ShapeHelper.ShapeTypes.AnchorPoint);
                var polygons = new List<PointCollection>();
                var hierarchy = new List<SegmentationData.Containers.HierarchyItem>();
                SetSegShapeHierarchy(shape, shapeTag, polygons, hierarchy);

                if (shapeTag != null)
                {
                    annotations.Add(new SegmentationData.Containers.SegShape()
                    {
                        IsAnchor = isAnchor,
                        Label = shapeTag.Label,
                        Polygons = polygons,
                        Hierarchy = hierarchy
                    });
                }
            }

            return annotations;
        }

        /// <summary>
        /// Each shape is one ring, so its hierarchy entry uses -1 for next, previous, child and
        /// parent: no siblings, holes or parent.
        /// </summary>
        private void SetSegShapeHierarchy(Polygon shape, ShapeTag shapeTag,
            List<PointCollection> polygons, List<SegmentationData.Containers.HierarchyItem> hierarchy)
        {
            if (shape != null && shapeTag != null)
            {
                polygons.Add(shape.Points);
                hierarchy.Add(new SegmentationData.Containers.HierarchyItem()
                {
                    Next = -1,
                    Previous = -1,
                    Child = -1,
                    Parent = -1
                });
            }
            else
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "A shape without any points was ignored."));
                return;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Opens the About dialog through the shared dialog helper.
        /// </summary>
        void OpenAboutWindow()
        {
            var clsDialog = new DialogUtils();
            clsDialog.ExecAboutDialog();
        }

        #endregion
    }
}
