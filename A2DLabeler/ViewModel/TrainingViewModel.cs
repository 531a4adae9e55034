/*
 * Runs one training cycle against a remote training web service and reflects its progress in bound
 * WPF properties. RunTrainCommand only shows a confirmation. The confirm command saves
 * annotations, then uploads the folder's images after checking the segmented count and pixel size.
 * It then creates a timestamped project, removes excluded images from it, starts training and
 * polls until the server reports an outcome, deleting the project when training does not succeed.
 * Messenger events keep the server name, the exclusion list and the server image counts current,
 * while trainingFailed and stopButtonPressed let StopTrain and the polling loop agree on how a run
 * ended.
 */
namespace SegmenterZoom.ViewModel
{
    using CommonServiceLocator;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using MLWS.Models;
    using SegmenterZoom.Events;
    using SegmenterZoom.Utilities;
    using SegmenterZoom.Properties;
    using SegmentationData.DataLoaders;
    using SegmentationData.Events;
    using SegmenterData.Interfaces;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    public class TrainingViewModel : ViewModelBase
    {
        /// <summary>
        /// Endpoint for every WebService created below; the name can be replaced at runtime by
        /// ServerNameChangedEvent, the port keeps the value read from settings.
        /// </summary>
        private string trainServerName;
        private uint trainServerPort;

        /// <summary>
        /// Both parameter objects are filled once by ReadSettings and sent as-is with each training
        /// request; TrainDnn also overwrites ClassWeights and KeypointWeights on trainingParameters
        /// for every run.
        /// </summary>
        private MLWS.Models.TrainingDataAugParams augmentationParameters = new MLWS.Models.TrainingDataAugParams();
        private MLWS.Models.TrainingDataParams trainingParameters = new MLWS.Models.TrainingDataParams();

        /// <summary>
        /// Set at the start of each confirmed run; StopTrain and ExcludeImagesFromPendingTraining
        /// read it, so it names the latest run.
        /// </summary>
        private string projectName;
        /// <summary>
        /// Compared against local json files plus server image counts minus excluded images in
        /// IsMinimumNumberOfImagesSegmented.
        /// </summary>
        private const int MinimumImagesThatMustBeSegmented = 5;
        /// <summary>
        /// Stays null until the first ExcludedImagesListChangedEvent arrives; every null check
        /// below treats that as nothing excluded.
        /// </summary>
        private List<string> excludedImagesFromPendingTrainingList;
        /// <summary>
        /// Taken from the number of responses CreateProject returns, then reduced by the number of
        /// excluded names, and shown as the image count of the project.
        /// </summary>
        private int pendingTrainingImageCountIncludedInDataSet;

        /// <summary>
        /// Set only after TerminateTraining returns without throwing; TrainDnn uses it to report a
        /// stop instead of a timeout or server failure.
        /// </summary>
        private bool stopButtonPressed;
        /// <summary>
        /// Starts true and is reset to true at each run; only the success branch of TrainDnn clears
        /// it, so a stop, a timeout or an error status all count as failure and lead to the project
        /// being deleted.
        /// </summary>
        private bool trainingFailed = true;
        /// <summary>
        /// Sent as the Threshold of ApplyParams when training starts.
        /// </summary>
        private float minimumTrainingConfidenceScore;

        private Visibility confirmTrainVisibility = Visibility.Hidden;
        private bool isNotTraining = true;
        private Visibility stopVisibility = Visibility.Hidden;
        private Visibility progressVisibility = Visibility.Hidden;
        /// <summary>
        /// Counts of images reported by ImageThumbServerImagesCountEvent; they are added to the
        /// local json count when checking the minimum.
        /// </summary>
        private uint privateServerImagesCount;
        private uint publicServerImagesCount;
        /// <summary>
        /// Percentage from 0 to 100, computed from the latest reported epoch in TrainDnn.
        /// </summary>
        private int progressValue;

        /// <summary>
        /// Settings are read before the handlers are registered, so the server name from settings
        /// applies until a ServerNameChangedEvent replaces it.
        /// </summary>
        public TrainingViewModel()
        {
            this.ReadSettings();
            Messenger.Default.Register<ServerNameChangedEvent>(this, this.ServerNameChangedEventHandler, false);
            Messenger.Default.Register<ExcludedImagesListChangedEvent>(this, this.ExcludedImagesListChangedEventHandler, false);
            Messenger.Default.Register<ImageThumbServerImagesCountEvent>(this, this.ImageThumbServerImagesCountEventHandler, false);
        }

        /// <summary>
        /// Copies the stored settings into the endpoint fields and the two parameter objects.
        /// ImageSize is stored as [width, height]; index 0 drives the pixel-size arithmetic and
        /// index 1 only the resize height.
        /// </summary>
        private void ReadSettings()
        {
            this.trainServerName = SegmenterZoom.Properties.Settings.Default.TrainServerName;
            this.trainServerPort = SegmenterZoom.Properties.Settings.Default.TrainServerPort;

            this.minimumTrainingConfidenceScore = SegmenterZoom.Properties.Settings.Default.MinimumTrainingConfidenceScore;

            this.trainingParameters.MaxEpochs = SegmenterZoom.Properties.Settings.Default.MaxEpochs;
            this.trainingParameters.ImageSize = new List<int> { SegmenterZoom.Properties.Settings.Default.ImageWidth, SegmenterZoom.Properties.Settings.Default.ImageHeight };
            this.trainingParameters.DropoutKeep = SegmenterZoom.Properties.Settings.Default.DropoutKeep;
            this.trainingParameters.KeypointMixPenalty = (float)SegmenterZoom.Properties.Settings.Default.KeypointMixPenalty;
            this.trainingParameters.EarlyStoppingAveraging = SegmenterZoom.Properties.Settings.Default.EarlyStoppingAveraging;
            // The cast to int drops any fractional part of the stored delta.
            this.trainingParameters.EarlyStoppingDelta = (int)SegmenterZoom.Properties.Settings.Default.EarlyStoppingDelta;
            this.trainingParameters.BatchSize = SegmenterZoom.Properties.Settings.Default.BatchSize;

            this.augmentationParameters.AugmentBrightness = SegmenterZoom.Properties.Settings.Default.AugmentBrightness;
            this.augmentationParameters.AugmentContrast = SegmenterZoom.Properties.Settings.Default.AugmentContrast;
            this.augmentationParameters.AugmentFlipX = SegmenterZoom.Properties.Settings.Default.AugmentFlipX;
            this.augmentationParameters.AugmentFlipY = SegmenterZoom.Properties.Settings.Default.AugmentFlipY;
            this.augmentationParameters.AugmentRotation = SegmenterZoom.Properties.Settings.Default.AugmentRotation;
            this.augmentationParameters.TranslateX = SegmenterZoom.Properties.Settings.Default.AugmentTransX;
            this.augmentationParameters.TranslateY = SegmenterZoom.Properties.Settings.Default.AugmentTransY;
            this.augmentationParameters.OccludeThreshold = SegmenterZoom.Properties.Settings.Default.OccludeMaskThreshold;
            this.augmentationParameters.SnrPossionMin = SegmenterZoom.Properties.Settings.Default.AugmentPoissonMin;
            this.augmentationParameters.SnrPossionMax = SegmenterZoom.Properties.Settings.Default.AugmentPoissonMax;
            this.augmentationParameters.ScaleMin = SegmenterZoom.Properties.Settings.Default.AugmentScaleMin;
            this.augmentationParameters.ScaleMax = SegmenterZoom.Properties.Settings.Default.AugmentScaleMax;

            // The setting is a comma-separated list, so "3,5,7" becomes [3, 5, 7]; an entry that
            // is not an integer makes Convert.ToInt32 throw, which aborts construction.
            this.augmentationParameters.BlurKernelSizes = SegmenterZoom.Properties.Settings.Default.BlurSizes.Split(',').ToList().ConvertAll(x => Convert.ToInt32(x));
        }

        private void ServerNameChangedEventHandler(ServerNameChangedEvent serverNameChangedEvent)
        {
            // Only affects WebService instances created after this point; the port is not changed.
            trainServerName = serverNameChangedEvent.Name;
        }

        private void ExcludedImagesListChangedEventHandler(ExcludedImagesListChangedEvent excludedImagesListChangedEvent)
        {
            // Replaces the whole list; it feeds both the minimum-count check and the server-side
            // exclusion.
            this.excludedImagesFromPendingTrainingList = excludedImagesListChangedEvent.ExcludedImagesList;
        }

        private void ImageThumbServerImagesCountEventHandler(ImageThumbServerImagesCountEvent imageThumbServerImagesCountEvent)
        {
            this.privateServerImagesCount = imageThumbServerImagesCountEvent.PrivateImages;
            this.publicServerImagesCount = imageThumbServerImagesCountEvent.PublicImages;
        }

        /// <summary>
        /// Each property setter returns early on an unchanged value, so bindings are notified only
        /// on real changes.
        /// </summary>
        public Visibility ConfirmTrainVisibility
        {
            get
            {
                return confirmTrainVisibility;
            }
            set
            {
                if (this.confirmTrainVisibility == value)
                {
                    return;
                }
                this.confirmTrainVisibility = value;
                this.RaisePropertyChanged(() => this.ConfirmTrainVisibility);
            }
        }

        /// <summary>
        /// Besides notifying the binding, every real change broadcasts TrainStateEvent with the
        /// inverted value, so other views learn when training starts and ends.
        /// </summary>
        public bool IsNotTraining
        {
            get
            {
                return isNotTraining;
            }
            set
            {
                if (this.isNotTraining == value)
                {
                    return;
                }
                this.isNotTraining = value;
                this.RaisePropertyChanged(() => this.IsNotTraining);
                Messenger.Default.Send(new TrainStateEvent { IsTraining = !this.isNotTraining });
            }
        }

        public Visibility StopVisibility
        {
            get
            {
                return stopVisibility;
            }
            set
            {
                if (this.stopVisibility == value)
                {
                    return;
                }
                this.stopVisibility = value;
                this.RaisePropertyChanged(() => this.StopVisibility);
            }
        }


        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                if (this.progressValue == value)
                {
                    return;
                }
                this.progressValue = value;
                this.RaisePropertyChanged(() => this.ProgressValue);
            }
        }

        public Visibility ProgressVisibility
        {
            get
            {
                return this.progressVisibility;
            }
            set
            {
                if (this.progressVisibility == value)
                {
                    return;
                }
                this.progressVisibility = value;
                this.RaisePropertyChanged(() => this.ProgressVisibility);
            }
        }

        /// <summary>
        /// Each getter read builds a new RelayCommand; a binding keeps whichever instance it read.
        /// </summary>
        public ICommand RunTrainCommand
        {
            get
            {
                return new RelayCommand(this.RunTrain);
            }
        }

        public ICommand RunTrainConfirmCommand
        {
            get
            {
                // The async lambda becomes an async void action; RunTrainConfirmedAsync catches
                // its own exceptions, so none escape from here.
                return new RelayCommand( async () => await this.RunTrainConfirmedAsync());
            }
        }

        public ICommand CancelTrainCommand
        {
            get
            {
                return new RelayCommand(this.CancelTrain);
            }
        }


        public ICommand StopTrainCommand
        {
            get
            {
                return new RelayCommand(this.StopTrain);
            }
        }

        /// <summary>
        /// Nothing is sent to the server here; the run only starts when the confirm command fires.
        /// </summary>
        private void RunTrain()
        {
            this.ConfirmTrainVisibility = Visibility.Visible;
        }

        private void CancelTrain()
        {
            this.ConfirmTrainVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Upload, project creation and exclusion run synchronously on the calling thread; the
        /// first real await is the polling delay inside TrainDnn, which is when StopTrainCommand
        /// can run.
        /// </summary>
        private async Task RunTrainConfirmedAsync()
        {       
            // The busy state is set before any server work so that the train command is disabled
            // while the run is in progress.
            this.ProgressVisibility = Visibility.Visible;
            this.ProgressValue = 0;
            this.IsNotTraining = false;
            this.trainingFailed = true;
            this.StopVisibility = Visibility.Visible;
            this.ConfirmTrainVisibility = Visibility.Hidden;
            this.stopButtonPressed = false;

            try
            {
                // Sent before the folder is scanned, so registered handlers run before the json
                // files are read by the upload and the count check.
                Messenger.Default.Send(new SaveAnnotationsRequestedEvent { SaveAnnotationsRequested = true });

                var device = ServiceLocator.Current.GetInstance<MainViewModel>().SelectedDevice;
                // Device name plus a local timestamp to the minute, for example a device "X"
                // yields "X_" followed by the yyyy-MM-dd-HH-mm stamp; two runs for one device
                // within the same minute produce the same name.
                this.projectName = device.Name + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm");
                // A false result means a notification was already sent; the run ends and the
                // finally block restores the idle state.
                if (this.UploadTrainingData())
                {
                    this.CreateProject(this.projectName, device.Name);

                    // Exclusion happens after CreateProject because it removes data from the
                    // project just named; the count shown is reduced by the names requested, not
                    // by what the server confirms.
                    if (excludedImagesFromPendingTrainingList != null && excludedImagesFromPendingTrainingList.Count > 0)
                    {
                        ExcludeImagesFromPendingTraining();
                        this.pendingTrainingImageCountIncludedInDataSet -= excludedImagesFromPendingTrainingList.Count;
                    }

                    Messenger.Default.Send(new DeviceSelectionEvent { Device = device });
                    string projectPopulation = String.Format("Number of Images used: {0}", pendingTrainingImageCountIncludedInDataSet);
                    string projectDesc = "Project Name: " + projectName;
                    Messenger.Default.Send(new TrainingProjectEvent { ProjectName = projectDesc, ProjectPopulation = projectPopulation });

                    // The -1 values for GPU and CPU counts are passed to the server unchanged.
                    await this.TrainDnn(this.projectName, -1, -1);
                    // Covers stop, timeout and error status; when TrainDnn throws instead, this
                    // check is skipped and the project is not deleted.
                    if (this.trainingFailed)
                    {
                        this.DeleteProject(this.projectName);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                this.IsNotTraining = true;
                this.StopVisibility = Visibility.Hidden;
                this.ProgressVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Resets the controls at once, while the polling loop in TrainDnn keeps running until the
        /// server reports a non-zero status; the later reset in RunTrainConfirmedAsync then changes
        /// nothing.
        /// </summary>
        private void StopTrain()
        {
            this.ConfirmTrainVisibility = Visibility.Hidden;

            try
            {
                this.StopTraining(this.projectName);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                this.IsNotTraining = true;
                this.StopVisibility = Visibility.Hidden;
                this.ProgressVisibility = Visibility.Hidden;
            }
        }

        private void StopTraining(string projectName)
        {
            try
            {
                // No status callback is passed, unlike the upload call.
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, null);
                wsCall.TerminateTraining();
                // Set only after the terminate call returns, so a failed stop is still reported as
                // a timeout or failure by TrainDnn.
                this.stopButtonPressed = true;
            }
            catch (Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, exception.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns one entry per image with pixel metadata: the physical size of one pixel after
        /// the image is resized to the training width. For a 2048-pixel-wide image, a training
        /// width of 512 and a metadata pixel width of 0.5, the result is 2048 / 512 * 0.5 = 2.0.
        /// Images without metadata are left out, so the checks below never see them.
        /// </summary>
        private List<Tuple<float, string>> GetPixelSizes(List<Tuple<string, string>> baseFileNamesList)
        {
            var cache = ServiceLocator.Current.GetInstance<MainViewModel>().dataLoader.ImageCache;         
            List<Tuple<float, string>> pixelSizes = new List<Tuple<float, string>>();
            foreach(var item in baseFileNamesList)
            {
                string fileName = item.Item1 + item.Item2;
                TiffReader tr = new TiffReader(fileName, cache);

                if (tr.PixelSize != null)
                {
                    float imagePixelSize = tr.Image.PixelWidth / (float)trainingParameters.ImageSize[0] * (float)tr.PixelSize.Value.Width;
                    pixelSizes.Add(new Tuple<float, string>(imagePixelSize, fileName));
                }
            }
            return pixelSizes;
        }

        /// <summary>
        /// Picks the most frequent pixel size among the images. Sizes [2.0, 2.0, 1.0] count as
        /// {2.0: 2, 1.0: 1}, giving 2.0. An empty list returns 0, which the caller treats as
        /// missing metadata.
        /// </summary>
        private float AutoDetectPixelSize(List<Tuple<float, string>> imagePixelSizes)
        {
            Dictionary<float, int> rankingCounter = new Dictionary<float, int>();
            foreach (var item in imagePixelSizes)
            {
                // Values are grouped by exact equality after rounding, so sizes that differ by
                // tiny amounts are counted separately.
                float roundedPixelSize = (float)Math.Round(item.Item1, 12);
                if (rankingCounter.ContainsKey(roundedPixelSize))
                {
                    rankingCounter[roundedPixelSize]++;
                }
                else
                {
                    rankingCounter[roundedPixelSize] = 1;
                }
            }

            var sortedPixelSizes = rankingCounter.ToList().OrderByDescending(o => o.Value).ToList();
            if (sortedPixelSizes.Count <= 0)
                return 0;

            return sortedPixelSizes[0].Key;
        }

        /// <summary>
        /// Accepts the set only if every size lies within a relative tolerance of the target. With
        /// a threshold of 0.05 and a target of 2.0, 2.08 passes (0.08 ≤ 0.1) and 2.2 fails (0.2
        /// &gt; 0.1). All failing files are listed in one error notification.
        /// </summary>
        private bool ValidatePixelSize(List<Tuple<float, string>> imagePixelSizes, float targetPixelSize)
        {
            List<string> tooLargeFileNames = new List<string>();

            foreach (var item in imagePixelSizes)
            {
                if (Math.Abs(item.Item1 - targetPixelSize) > Settings.Default.PixelSizeVariationThreshold * targetPixelSize)
                { 
                    tooLargeFileNames.Add(item.Item2);
                }
            }

            if (tooLargeFileNames.Count > 0)
            {
                string message = $"The following images\n";
                foreach (var item in tooLargeFileNames)
                {
                    message += $"{item}\n";
                }

                // The field of view shown is the target pixel size times the training width, for
                // example 2.0 * 512 = 1024, and the threshold is shown as a percentage.
                message += $"have Field of Views that differ from the specified size of {targetPixelSize * trainingParameters.ImageSize[0]} by more than {Settings.Default.PixelSizeVariationThreshold * 100:F2}%\n";

                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gates and performs the upload: it checks the minimum segmented count, settles the device
        /// pixel size, validates every image against it, then sends one item per image. Returns
        /// false after a notification on any failed check, and rethrows service exceptions after
        /// notifying.
        /// </summary>
        public bool UploadTrainingData()
        {
            // The image list passed false, so it holds every file that matches the wildcard; pixel
            // sizes below are measured only on images with polygons.
            var segmentedImagesToTrain = GetSegmentedImagesToTrain(false);
            if (!this.IsMinimumNumberOfImagesSegmented())
            {
                string message = $"Please segment at least {MinimumImagesThatMustBeSegmented} images before training.";
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, message));
                return false;
            }

            var device = ServiceLocator.Current.GetInstance<MainViewModel>().SelectedDevice;
            var imagePixelSizes = GetPixelSizes(GetSegmentedImagesToTrain(true));
            // A pixel size of zero or less means the device has none yet; the detected value is
            // written to the device and broadcast with UseThisPixelSizeEvent so others adopt it.
            if (device.PixelSize <= 0.0)
            {
                device.PixelSize = AutoDetectPixelSize(imagePixelSizes);
                if (device.PixelSize <= 0.0)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, $"{device.Name}'s pixel size cannot be set because no pixel size was found in the imge metadata.\nUse the BraroTec Watermarking Tool to set pixel size metadata."));
                    return false;
                }
                Messenger.Default.Send(new UseThisPixelSizeEvent { PixelSize = device.PixelSize });
            }

            if(!ValidatePixelSize(imagePixelSizes, device.PixelSize))
                return false;
            

            // The segment corner points are sent as zero; the resize target comes from the
            // configured image size.
            var trainingScope = new MLWS.Models.Training
            {
                ClassName = device.Name,
                DataSetList = new List<MLWS.Models.TrainingDataSetItem>(),
                TopLeftOfAllSegments = new System.Windows.Point(0, 0),
                BottomRightOfAllSegments = new System.Windows.Point(0, 0),
                ResizeImageWidthTo = (uint)trainingParameters.ImageSize[0],
                ResizeImageHeightTo = (uint)trainingParameters.ImageSize[1],
            };

            foreach (var segmentedImage in segmentedImagesToTrain)
            {
                // Label and keypoint files are named from the image base path, so "dir/a.tif"
                // pairs with "dir/a_cls.png" and "dir/a_kpt.png"; whether they exist is not
                // checked here.
                string imageFile = segmentedImage.Item1 + segmentedImage.Item2;
                string labelFile = segmentedImage.Item1 + "_cls.png";
                string keypointFile = segmentedImage.Item1 + "_kpt.png";

                trainingScope.DataSetList.Add(new MLWS.Models.TrainingDataSetItem
                {
                    ImageFileName = imageFile,
                    SegmentationFileName = labelFile,
                    KeypointFileName = keypointFile,
                    PixelSize = device.PixelSize,
                });
            }

            try
            {
                // The upload is the only call that passes a status writer to the web service.
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, SegmenterZoom.Utilities.Status.WriteSimple);
                List<string> apiResponses = wsCall.UploadTrainData(trainingScope);
                if (apiResponses != null && apiResponses.Count == 0)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "No data was added to the training set."));
                    return false;
                }

                // A response count that differs from the number of items only produces a warning;
                // the upload still counts as successful.
                if (apiResponses.Count != trainingScope.DataSetList.Count)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, $"Only {apiResponses.Count} images were uploaded or updated, but {trainingScope.DataSetList.Count} were uploaded to the server. Check the server logs to diagnose"));
                }
            }
            catch (Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, exception.Message));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Creates the server project for the uploaded data; the number of responses is stored as
        /// the image count of the project used in the summary text.
        /// </summary>
        public void CreateProject(string projectName, string className)
        {
            var training = new MLWS.Models.Training
            {
                ProjectName = projectName,
                ClassName = className};
            try
            {
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, null);
                List<string> apiResponses = wsCall.CreateProject(training);
                pendingTrainingImageCountIncludedInDataSet = apiResponses.Count;
            }
            catch (Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Project should have been created.  " + exception.Message));
                throw;
            }
        }

        /// <summary>
        /// Builds [1.0, weights of each device segment in order]; segments weighted 2.0 and 0.5
        /// give [1.0, 2.0, 0.5].
        /// </summary>
        private List<float> GetSegmentWeights(IDevice device)
        {
            var weights = new List<float> { 1.0f };
            foreach (IDeviceSegment segment in device.DeviceSegments)
            {
                weights.Add(segment.Weight);
            }
            return weights;
        }

        /// <summary>
        /// Same layout as the segment weights: a leading 1.0 followed by each device keypoint
        /// weight in order.
        /// </summary>
        private List<float> GetKeypointWeights(IDevice device)
        {
            var weights = new List<float> { 1.0f };
            foreach (float keyPointWeight in device.KeypointWeights)
            {
                weights.Add(keyPointWeight);
            }
            return weights;
        }

        /// <summary>
        /// Starts training and polls the server until it reports an outcome or the check limit runs
        /// out, updating ProgressValue and sending ProgressEvent while it runs. Success clears
        /// trainingFailed; every other outcome leaves it set for the caller. Exceptions are
        /// reported, the server log is shown, and the exception is rethrown.
        /// </summary>
        public async Task TrainDnn(string projectName, int numberOfGpus, int numberOfCpus)
        {
            var device = ServiceLocator.Current.GetInstance<MainViewModel>().SelectedDevice;

            trainingParameters.ClassWeights = GetSegmentWeights(device);
            trainingParameters.KeypointWeights = GetKeypointWeights(device);

            // Results go to the device's own training target when it has one, otherwise to a
            // target named after the project; the log target uses the same name.
            var inferTargetName = string.IsNullOrEmpty(device.TrainingTarget) ? projectName : device.TrainingTarget;

            var applyParams = new MLWS.Models.ApplyParams
            {
                ProjectName = projectName,
                TargetName = inferTargetName,
                TargetLogs = inferTargetName,
                Overwrite = true,
                PreconfiguredProject = device.IsReadOnly,
                Threshold = this.minimumTrainingConfidenceScore,
            };
            var trainDnn = new MLWS.Models.Training
            {
                ProjectName = projectName,
                NumGpus = numberOfGpus,
                NumCpus = numberOfCpus,
                DataParams = this.trainingParameters,
                DataAugParams = this.augmentationParameters,
                DataApplyParams = applyParams,
            };

            try
            {
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, null);
                wsCall.TrainDnn(trainDnn);

                // Status 0 means still running, 1 means finished, and any other value ends
                // polling. The limit allows up to 128800 * 5 s = 644000 s, about 7.5 days, before
                // giving up.
                int status = 0;
                int numberOfStatusChecks = 128800; // 5 seconds between checks.
                for(int i = 0; i < numberOfStatusChecks; i++)
                {
                    status = wsCall.IsTrainingDone();
                    if (status == 0)
                    {
                        var trainStatus = wsCall.GetTrainingStatus();
                        if (trainStatus.ProgressList.Count > 0)
                        {
                            // Progress is the latest epoch as a share of MaxEpochs, truncated:
                            // epoch 30 of 120 gives 25.
                            ProgressValue = (int)((float)trainStatus.ProgressList[trainStatus.ProgressList.Count - 1].Epoch / (float)trainingParameters.MaxEpochs * 100);
                            Messenger.Default.Send(new ProgressEvent { Progress = trainStatus.ProgressList[trainStatus.ProgressList.Count - 1] });
                        }

                        await Task.Delay(5000);
                    }
                    else if (status == 1)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Success, "Training completed successfully."));
                        Messenger.Default.Send(new TrainingCompletedEvent { IsSuccessful = true });
                        this.trainingFailed = false;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                // Forced to 100 on every exit from the loop, whatever the outcome.
                ProgressValue = 100;

                // A stop is reported as such; any other unsuccessful exit, including an error
                // status, gets the time-frame message.
                if (this.trainingFailed)
                {
                    if (stopButtonPressed)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Success, "Training was stopped."));
                    }
                    else
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Training was not completed within given time frame."));
                    }
                }

                // Only for error statuses above 1 that did not follow a stop: the last server log
                // line containing "- ERROR -" is reported, or a generic message is sent if none is
                // found, and the server log window is opened.
                if (status > 1 && !stopButtonPressed)
                {
                    var serverLog = wsCall.GetLogsForInference();
                    serverLog = serverLog.Where(x => x.Contains("- ERROR -")).ToList();
                    if (serverLog.Count > 0)
                    {
                        var lastError = serverLog.Last();
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Training failed: " + lastError));
                    }
                    else
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Training failed for an unknown reason."));
                    }

                    new MlServer().ShowServerLog();
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Error occurred during training. " + ex.Message));
                new MlServer().ShowServerLog();
                throw;
            }
        }

        /// <summary>
        /// Removes the named project from the server; a false result only produces a notification,
        /// while an exception is reported and rethrown.
        /// </summary>
        public void DeleteProject(string projectName)
        {
            var projectDetails = new MLWS.Models.ProjectDetails
            {             
                ProjectName = projectName
            };

            try
            {
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, null);
                bool success = wsCall.DeleteProject(projectDetails);
                if (!success)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Project could not be removed."));
                }
            }
            catch (Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Project could not be removed from server.  " + exception.Message));
                throw;
            }
        }

        /// <summary>
        /// Scans the folder of the current image using the "WildCard" app setting and returns
        /// (folder plus base name, extension) pairs, so Item1 + Item2 is the full path and Item1
        /// alone is the prefix for label files. With ignoreUnsegmentedFiles set, only images whose
        /// json file exists and holds at least one polygon are kept.
        /// </summary>
        private List<Tuple<string, string>> GetSegmentedImagesToTrain(bool ignoreUnsegmentedFiles)
        {
            string currentFile = ServiceLocator.Current.GetInstance<MainViewModel>().CurrentImageName;
            string workingDirectory = System.IO.Path.GetDirectoryName(currentFile);

            string[] allImages = System.IO.Directory.GetFiles(workingDirectory, System.Configuration.ConfigurationManager.AppSettings["WildCard"]);
            var baseFileNamesList = new List<Tuple<string, string>>();

            foreach (string imageFile in allImages)
            {
                if (ignoreUnsegmentedFiles)
                {
                    var jsonFileName = FileUtils.GetJsonFileName(imageFile);
                    if (File.Exists(jsonFileName))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        using (StreamReader sr = new StreamReader(jsonFileName))
                        using (JsonTextReader reader = new JsonTextReader(sr))
                        {
                            // The json is read as a generic object first and then converted to a
                            // polygon list through its text form.
                            var polygons = serializer.Deserialize(reader);
                            if (JsonConvert.DeserializeObject<List<PolygonShape>>(polygons.ToString()).Count == 0)
                            {
                                // No polygons found; do not add to training set.
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // No json file found; do not add to training set.
                        continue;
                    }
                }
                baseFileNamesList.Add(
                    new Tuple<string, string>(
                        System.IO.Path.Combine(workingDirectory, Path.GetFileNameWithoutExtension(imageFile)), 
                        Path.GetExtension(imageFile)
                    )
                );
            }

            return baseFileNamesList;
        }

        /// <summary>
        /// Counts every json file in the folder larger than 5 bytes, whether or not it matches an
        /// image, adds the server image counts and subtracts the excluded ones. For example, 3
        /// local + 2 private + 1 public - 2 excluded = 4, which is below 5, so the result is false.
        /// </summary>
        private bool IsMinimumNumberOfImagesSegmented()
        {
            string currentFile = ServiceLocator.Current.GetInstance<MainViewModel>().CurrentImageName;
            string workingDirectory = System.IO.Path.GetDirectoryName(currentFile);

            string[] jsonFiles = System.IO.Directory.GetFiles(workingDirectory, "*.json");

            uint numberOfImagesSegmented = 0;
            foreach (string jsonFilename in jsonFiles)
            {
                var details = new System.IO.FileInfo(jsonFilename);
                if (details.Length > 5)
                {
                    // Skip over black empty files
                    numberOfImagesSegmented++;
                }
            }

            numberOfImagesSegmented += this.privateServerImagesCount + this.publicServerImagesCount;

            if (this.excludedImagesFromPendingTrainingList != null)
                numberOfImagesSegmented -= (uint)this.excludedImagesFromPendingTrainingList.Count;

            if (numberOfImagesSegmented < MinimumImagesThatMustBeSegmented)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the server to remove the excluded images from the current project. A null or empty
        /// response gives only a warning, and an exception is reported and rethrown.
        /// </summary>
        private void ExcludeImagesFromPendingTraining()
        {
            var projectDetails = new MLWS.Models.ProjectDetails
            {
                ProjectName = projectName,
                DataNames = new List<string>()
            };

            foreach (var pendingTrainingImage in excludedImagesFromPendingTrainingList)
            {
                // Check if the image name contains a patch of unexpected parent directory names
                var imageName = pendingTrainingImage;
                // Names are cut to start at "Image_" when it appears after the first character, so
                // "sub/Image_012.tif" becomes "Image_012.tif"; names where it is missing or
                // already at the start are sent unchanged.
                var acceptedDirectoryNameIndex = pendingTrainingImage.IndexOf("Image_");
                if (acceptedDirectoryNameIndex > 0)
                {
                    imageName = pendingTrainingImage.Substring(acceptedDirectoryNameIndex);
                }
                projectDetails.DataNames.Add(imageName);
            }

            try
            {
                MLWS.WebService wsCall = new MLWS.WebService(trainServerName, trainServerPort, null);
                List<string> apiResponses = wsCall.DeleteData(projectDetails);
                if (apiResponses != null)
                {
                    if (apiResponses.Count == 0)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "There were no image to exclude."));
                    }
                }
                else
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "There were no image to exclude."));
                }
            }
            catch (Exception exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, exception.Message));
                throw;
            }
        }
    }
}
