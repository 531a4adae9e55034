/*
 * Keeps two thumbnail lists for a labeling view: images in a local folder that match a wildcard,
 * and server images for the selected device that have no local match by hash. Selecting a device
 * asks the train server for its metadata. Each public image is downloaded and cached with its
 * segmentation and keypoint masks, and a blended overlay is written next to it with an "f"
 * appended to the path. Both lists are then rebuilt from the folder in Settings, pairing local
 * files with cached server images by comparing the hash from ReduceImage.Create with the hash the
 * server supplied. Clicking a server thumbnail toggles its exclusion from pending training, and
 * all coordination (folder, selection, visibility, exclusion list, counts, errors) goes through
 * the MVVM Light messenger.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using MLWS;
using MLWS.Models;
using OpenCvSharp;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.Extensions;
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
using System.Windows.Input;
using System.Windows.Media;
using Cursor = SegmenterZoom.Utilities.Cursor;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// Receives navigation, folder, device and visibility events through overrides of the base view
    /// model, and exposes bindable collections and commands for the thumbnail panels.
    /// </summary>
    public class ImageThumbsViewModel : ImageThumbsGenericViewModel
    {
        #region Variables
        // ************************************
        // *****    Private members    *****
        // ************************************
        private string serverName;
        /// <summary>
        /// Suffixes appended to a server thumbnail's Title for its tooltip; ImageThumbDbSelected
        /// switches between them whenever the thumbnail is toggled.
        /// </summary>
        private const string includedTooltip = " is included in the pending training set.";
        private const string excludedTooltip = " is excluded from the pending training set.";
        private const string ImageCacheTrainedFolder = "ImageCacheTrained";
        /// <summary>
        /// Holds the Titles of server thumbnails the user has excluded. Every
        /// ExcludedImagesListChangedEvent carries this same list object, not a copy.
        /// </summary>
        private readonly List<string> excludedImagesFromPendingTrainingList = new List<string>();
        private readonly MlServer mlServer = new MlServer();
        private Visibility imageThumbsVisibility = Visibility.Hidden;
        /// <summary>
        /// The first collection holds local folder images, in the order Directory.GetFiles returns
        /// them. The second holds cached server images whose hash matched no local image.
        /// </summary>
        private ObservableCollection<ImageThumbItem> imageThumbCollection, imageThumbDbCollection;
        private ObservableCollection<string> deviceVersionsList = new ObservableCollection<string>();
        private string selectedDeviceVersion;
        /// <summary>
        /// DbFileName of the highlighted local thumbnail: the cached overlay path of its matching
        /// server image, or "" when none matched.
        /// </summary>
        private string localImageThumbSelected = "";
        private int selectedImageThumbCollectionIndex;

        /// <summary>
        /// Counts from the last device selection: public items that produced an overlay file, and
        /// items the server marked private.
        /// </summary>
        private uint publicServerImagesCount;
        private uint privateServerImagesCount;
        #endregion

        public ImageThumbsViewModel()
        {
            try
            {
                serverName = Settings.Default.ServerName.Substring("http://".Length);
                Messenger.Default.Register<TrainingCompletedEvent>(this, ReceiveTrainingCompletedEvent);
                Messenger.Default.Register<ServerNameChangedEvent>(this, ServerNameChangedEventHandler);
                // Must run before any cache or flag path is used, because it is what sets
                // localAppDataFolder and localAppDataFlagFileName.
                CleanCacheIfFlagFilePresent();

                // Default wildcard taken from app config; ReceiveImageThumbsFolderEvent replaces
                // it with the pattern carried by each folder event.
                searchPattern = ConfigurationManager.AppSettings["WildCard"];

                // Blocks until the server returns the device list.
                GetDevices();
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
            }
        }

        /// <summary>
        /// Makes sure the per-user application folder exists, then empties the trained-image cache
        /// once if a successful training run left the flag file.
        /// </summary>
        private void CleanCacheIfFlagFilePresent()
        {
            // Check if flag present 
            localAppDataFolder =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    applicationFolder);
            if (!Directory.Exists(localAppDataFolder))
            {
                Directory.CreateDirectory(localAppDataFolder);
            }

            localAppDataFlagFileName = Path.Combine(localAppDataFolder, cleanImageCacheTrainedFlagFile);
            if (File.Exists(localAppDataFlagFileName))
            {
                // The flag is deleted before cleaning, so the cache is cleaned only once for each
                // flag written.
                File.Delete(localAppDataFlagFileName);
                CleanCacheFolders();
            }
        }

        /// <summary>
        /// Mirrors a selection made in the main image view onto the thumbnail strip, using the same
        /// index.
        /// </summary>
        protected override void ReceiveImageMainSelectedEvent(NavigationEvent imageMainSelectedEvent)
        {
            var index = imageMainSelectedEvent.ImageIndex;
            // highlight selection in the list of thumbnails
            SelectedImageThumbCollectionIndex = index;
            // An index past the local file count still updates SelectedImageThumbCollectionIndex,
            // but it moves neither the highlight nor LocalImageThumbSelected.
            if (index < filesInFolderCount) // should never not be the case...
            {
                DrawThumbnailSelectionBorder(index);
                LocalImageThumbSelected = ImageThumbCollection[index].DbFileName;
            }
        }

        /// <summary>
        /// After a successful training run, marks the cache as stale for the next start and asks
        /// the user to restart. Nothing is cleaned during this session.
        /// </summary>
        private void ReceiveTrainingCompletedEvent(TrainingCompletedEvent trainingCompletedEvent)
        {
            if (trainingCompletedEvent.IsSuccessful)
            {
                File.WriteAllText(localAppDataFlagFileName, "Data");
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Information, 
                    "Please restart the application to refresh segmentation images."));
            }
        }

        protected override void ReceiveShowImageThumbsEvent(ShowImageThumbsEvent showEvent)
        {
            ImageThumbsVisibility = showEvent.Show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Each folder event replaces the wildcard and folder, then rebuilds both lists.
        /// </summary>
        protected override void ReceiveImageThumbsFolderEvent(ImageThumbsFolderEvent folderEvent)
        {
            searchPattern = folderEvent.SearchPattern;
            folderPath = folderEvent.FolderPath;
            receivedFolderEventsCount++;
            // The first folder event keeps the cache. Later ones empty it unless KeepCache is set,
            // which forces server images to download again on the next device selection.
            if (receivedFolderEventsCount > 1 && !folderEvent.KeepCache)
            {
                CleanCacheFolders();
            }

            InitializeImageThumbCollection(folderEvent.FolderPath);
        }

        private void ServerNameChangedEventHandler(ServerNameChangedEvent serverNameChangedEvent)
        {
            serverName = serverNameChangedEvent.Name.Substring("http://".Length);
        }

        /// <summary>
        /// Deletes only the files directly inside the cache folder, not subfolders. A file that
        /// fails to delete is skipped silently. Other errors, such as failing to enumerate the
        /// folder, are reported as notifications.
        /// </summary>
        private void CleanCacheFolders()
        {
            // clean up ImageCacheTrainedFolder folders
            var localCacheFolderFilename = Path.Combine(localAppDataFolder, ImageCacheTrainedFolder);
            try
            {
                if (Directory.Exists(localCacheFolderFilename))
                {
                    var di = new DirectoryInfo(localCacheFolderFilename);
                    foreach (var fi in di.EnumerateFiles())
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch
                        {
                            //failed to delete -- could have been created by another scope
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds both lists from scratch. Local images must be added first, because a server
        /// image enters the second list only when its hash matches none of them. The server side
        /// comes from deviceImageRawList, which ReceiveDeviceSelectionEvent fills.
        /// </summary>
        private void InitializeImageThumbCollection(string folderPath)
        {
            ImageThumbCollection = new ObservableCollection<ImageThumbItem>();
            ImageThumbDbCollection = new ObservableCollection<ImageThumbItem>();
            if (!Directory.Exists(folderPath))
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Warning,
                    "Image Thumbs: Folder does not exist. " + folderPath));
                // With a count of zero, DrawThumbnailSelectionBorder and the selection handlers do
                // nothing.
                filesInFolderCount = 0;
                return;
            }

            var files = Directory.GetFiles(folderPath, searchPattern);
            // Each file adds exactly one thumbnail, so this count equals the local collection's
            // size, and selection code loops up to it.
            filesInFolderCount = files.Length;

            foreach (var file in files)
            {
                AddImageToCollection(file);
            }


            var index = 0;
            // index counts only the items actually added, so each Index equals that item's
            // position in ImageThumbDbCollection. ImageThumbDbSelected depends on this.
            foreach (var deviceImage in deviceImageRawList)
            {
                //Check if hash is not in ImageThumbCollection

                if (ImageThumbCollection.FirstOrDefault(x => x.Hash == deviceImage.Hash) == null)
                {
                    var color = Brushes.DarkGray;
                    var title = Path.GetFileNameWithoutExtension(deviceImage.FileName).GetLast(20);

                    bool presentOnServerDb = false;
                    if (deviceTrainedVersionImageList != null)
                    {
                        if (deviceTrainedVersionImageList.Count > 0)
                        {
                            var imageName = Path.GetFileNameWithoutExtension(deviceImage.FileName);
                            // Cache files are named serverName_Name, so server names get the same
                            // prefix before comparing. For server "srv" and item "img1", the
                            // string "srv_img1" matches the cached file "srv_img1.tiff" once its
                            // extension is removed.
                            presentOnServerDb = deviceTrainedVersionImageList.Select(x => serverName + "_" + x.Name).Contains(imageName);
                        }
                    }

                    // Every server thumbnail starts out with the included tooltip. Exclusion state
                    // is reset only through ReceiveDeviceSelectionEvent.
                    ImageThumbDbCollection.Add(new ImageThumbItem
                    {
                        FileName = deviceImage.FileName,
                        Title = title,
                        Index = index++,
                        BrushColor = color,
                        ToolTip = title + includedTooltip,
                        IsSelectedVersionVisible = presentOnServerDb
                    });
                }
            }


            // highlight thumbnail selected
            if (ImageThumbCollection.Count > 0)
            {
                // Each rebuild moves the highlight back to the first local thumbnail.
                DrawThumbnailSelectionBorder(0);
                LocalImageThumbSelected = ImageThumbCollection[0].DbFileName;
            }


        }

        /// <summary>
        /// Adds one local file as a thumbnail. ReduceImage.Create resizes it to the configured
        /// size, returns its hash and gives the path of the reduced copy.
        /// </summary>
        private void AddImageToCollection(string file)
        {
            //Compute Hash with a resized and cropped image.

            uint desiredSizeX = (uint)Settings.Default.ImageWidth;
            uint desiredSizeY = (uint)Settings.Default.ImageHeight;
            string newImageFilePath;

            string imageHash = ReduceImage.Create(file, out newImageFilePath, desiredSizeX, desiredSizeY);

            // The hash links a local file to a downloaded server image. The server-side hash is
            // the UserTag stored by SaveImageSegmentationKeypointFiles.
            var serverImage = deviceImageRawList.FirstOrDefault(x => x.Hash == imageHash);

            string dbFileName = serverImage != null ? serverImage.FileName : "";

            var title = Path.GetFileNameWithoutExtension(file).GetLast(12);
            // When a server image matches, the thumbnail shows that image's cached overlay instead
            // of the reduced local copy.
            var imageFile = dbFileName == "" ? newImageFilePath : dbFileName;
            var isInDb = dbFileName == "";

            var toolTip = dbFileName == "" ? title + " has not yet been used in training. Included in pending training." 
                                            : title + " was used in previous training set. Included in pending training.";

            // The item is appended, so Index equals its position; ImageThumbSelected uses Index as
            // a collection index.
            var index = ImageThumbCollection.Count;
            
            ImageThumbCollection.Add(new ImageThumbItem
            {
                FileName = imageFile,
                Title = title,
                Index = index,
                BrushColor = Brushes.DarkSlateGray,
                ToolTip = toolTip,
                Hash = imageHash,
                DbFileName = dbFileName,
                IsSelectedVersionVisible = isInDb
            });

        }

        /// <summary>
        /// Runs in this order: clear and broadcast exclusions, fetch the device's full image list,
        /// refresh versions, fill the cache, rebuild both lists, then publish the counts. The wait
        /// cursor is restored even on failure.
        /// </summary>
        protected override void ReceiveDeviceSelectionEvent(DeviceSelectionEvent deviceEvent)
        {
            selectedDevice = deviceEvent.Device;

            Cursor.Wait(true);
            try
            {
                excludedImagesFromPendingTrainingList.Clear();
                Messenger.Default.Send(new ExcludedImagesListChangedEvent() { ExcludedImagesList = excludedImagesFromPendingTrainingList });

                deviceCompleteImageList = ListData(null, selectedDevice.Name);

                // ListData returns null after reporting the problem. Returning here leaves the
                // previous lists and counts in place, but the exclusions have already been
                // cleared.
                if (deviceCompleteImageList == null)
                {
                    return; // error in code -- return early
                }



                // Cleared so no trained list from the previous device remains. It is refilled only
                // if UpdateDeviceVersion changes SelectedDeviceVersion, because the setter returns
                // early when the value is unchanged.
                deviceTrainedVersionImageList = null;

                UpdateDeviceVersion();

                var localCacheFolderFilename = Path.Combine(localAppDataFolder, ImageCacheTrainedFolder);

                if (!Directory.Exists(localCacheFolderFilename))
                {
                    Directory.CreateDirectory(localCacheFolderFilename);
                }

                uint privateImageCount = 0;
                deviceImageRawList.Clear();


                foreach (var dataItem in deviceCompleteImageList)
                {
                    // Private items are counted but never downloaded, so they never appear as
                    // thumbnails.
                    if (dataItem.Private)
                    {
                        privateImageCount++;
                        continue;
                    }

                    // Every cache file for an item shares the stem serverName_Name, which the
                    // version check and RemoveRelatedFiles both rely on.
                    var outputImageFileName = Path.Combine(localCacheFolderFilename, serverName + "_" + dataItem.Name + ".tif");
                    var outputSegmentationImageFileName = Path.Combine(localCacheFolderFilename, serverName + "_" + dataItem.Name + "_cls.png");
                    var outputKeypointImageFileName = Path.Combine(localCacheFolderFilename, serverName + "_" + dataItem.Name + "_kpt.png");
                    var outputHashFileName = Path.Combine(localCacheFolderFilename, serverName + "_" + dataItem.Name + ".hash");

                    var outputTimeStampFileName = Path.Combine(localCacheFolderFilename, serverName + "_" + dataItem.Name + ".timestamp");
                    var oldTimeStamp = "";

                    if (File.Exists(outputTimeStampFileName))
                    {
                        oldTimeStamp = File.ReadAllText(outputTimeStampFileName);
                    }

                    var newTimeStamp = dataItem.TimeStamp != null ? dataItem.TimeStamp : "";

                    var imageHash = "";
                    // Downloads again when the image is missing or the stored timestamp differs. A
                    // null server timestamp is compared as "". For example, a cached "5" against a
                    // server "6" triggers a download, while "6" against "6" reuses the stored
                    // hash.
                    if (!File.Exists(outputImageFileName) || oldTimeStamp != newTimeStamp)
                    {
                        imageHash = SaveImageSegmentationKeypointFiles(dataItem.Name, outputImageFileName, outputSegmentationImageFileName, outputKeypointImageFileName);

                        if (imageHash != null)
                        {
                            // When the download fails, no new hash is written and any older .hash
                            // file is left as it was.
                            File.WriteAllText(outputHashFileName, imageHash);
                        }

                        File.WriteAllText(outputTimeStampFileName, dataItem.TimeStamp);
                    }
                    else
                    {
                        if (File.Exists(outputHashFileName))
                        {
                            imageHash = File.ReadAllText(outputHashFileName);
                        }
                    }


                    // CreateOverlay writes the overlay at the ".tif" path plus "f", so only items
                    // that got an overlay are listed. Their hash is "" when no .hash file was
                    // found.
                    if (File.Exists(outputImageFileName + "f")) 
                    {
                        deviceImageRawList.Add(new ImageThumbItem { FileName = outputImageFileName + "f", Hash = imageHash });
                    }
                }

                // Read in images from collection again
                string folderPath = Settings.Default.ImagesFolder;
                // Rebuilds from the folder in Settings rather than the last folder received in a
                // folder event.
                InitializeImageThumbCollection(folderPath);

                PrivateServerImagesCount = privateImageCount;
                // Counts overlays found, so it can be lower than the number of public items the
                // server listed.
                PublicServerImagesCount = (uint)deviceImageRawList.Count;

                Messenger.Default.Send(new ImageThumbServerImagesCountEvent() { PrivateImages = PrivateServerImagesCount, PublicImages = PublicServerImagesCount });
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
            }
            finally
            {
                Cursor.Wait(false);
            }
        }
        #region Commands

        /// <summary>
        /// Each read of these properties builds a new RelayCommand instance.
        /// </summary>
        public ICommand ImageThumbSelectedCommand => new RelayCommand<string>(ImageThumbSelected);
        public ICommand ImageThumbDbSelectedCommand => new RelayCommand<string>(ImageThumbDbSelected);
        public ICommand AddImageToFolderCommand => new RelayCommand(AddImageToFolder);
        public ICommand DeleteImageFromFolderCommand => new RelayCommand<string>(DeleteImageFromFolder);


        /// <summary>
        /// Deletes the file and its companions, then announces the removal. This method does not
        /// rebuild the lists itself.
        /// </summary>
        private void DeleteImageFromFolder(string fileName)
        {
            RemoveRelatedFiles(fileName);
            Messenger.Default.Send(new AddedOrRemovedFilesInFolderEvent { Added = false });
        }

        /// <summary>
        /// Given a path such as "C:\imgs\thumbs\a.tif", deletes that file plus a.hash, a_cls.png
        /// and a_kpt.png in thumbs, and then a.json, a.tif, a_cls.png and a_kpt.png in imgs.
        /// Missing files are skipped.
        /// </summary>
        private static void RemoveRelatedFiles(string fileName)
        {
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            var directoryName = Path.GetDirectoryName(fileName);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            if (directoryName != null)
            {
                var tempFile = Path.Combine(directoryName, baseName + ".hash");
                //Remove related hash file
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                //Remove related segementation image file
                tempFile = Path.Combine(directoryName, baseName + "_cls.png");

                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile); 
                }
                //Remove related keypoint image file
                tempFile = Path.Combine(directoryName, baseName + "_kpt.png");

                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile); 
                }
            }

            // The parent folder is the one above the file's own folder, where the companion files
            // share the same base name.
            var parentFolder = Directory.GetParent(directoryName).FullName;

            //Remove related list image 
            var relatedFile = Path.Combine(parentFolder, baseName + ".json");
            if (File.Exists(relatedFile))
            {
                File.Delete(relatedFile); //list image
            }
            relatedFile = Path.Combine(parentFolder, baseName + ".tif");
            if (File.Exists(relatedFile))
            {
                File.Delete(relatedFile); //main image
            }
            //Remove related segementation image file
            relatedFile = Path.Combine(parentFolder, baseName + "_cls.png");

            if (File.Exists(relatedFile))
            {
                File.Delete(relatedFile); //segementation image
            }
            //Remove related keypoint image file
            relatedFile = Path.Combine(parentFolder, baseName + "_kpt.png");

            if (File.Exists(relatedFile))
            {
                File.Delete(relatedFile); //keypoint image
            }
        }

        /// <summary>
        /// Copies one chosen .tif into the current folder and announces the addition. File.Copy
        /// does not overwrite, so a name already present throws, and the catch reports it.
        /// </summary>
        private void AddImageToFolder()
        {
            //Open file dialog and copy files to image path
            var ofd = new OpenFileDialog {DefaultExt = ".tif", Filter = "TIF Files (*.tif)|*.tif" }; 
            var result = ofd.ShowDialog();
            if (result == true)
            {
                string filename = ofd.FileName;
                try
                {
                    string destFile = Path.Combine(folderPath, Path.GetFileName(filename));
                    File.Copy(filename, destFile);
                    // Refresh image thumbnails
                    Messenger.Default.Send(new AddedOrRemovedFilesInFolderEvent{ Added = true });
                }
                catch (Exception e)
                {
                    Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, e.Message));
                }

            }
        }

        /// <summary>
        /// Finds the clicked thumbnail by FileName; First throws if no thumbnail has that name. The
        /// thumbnail's Index then serves both as the highlight index and as the index sent to the
        /// main view.
        /// </summary>
        private void ImageThumbSelected(string fileName)
        {
            var index = ImageThumbCollection.First(x => x.FileName == fileName).Index;
            if (index < filesInFolderCount
            ) // should never not be the case, since it a selection that can only come from the UI
            {
                DrawThumbnailSelectionBorder(index);
                LocalImageThumbSelected = ImageThumbCollection[index].DbFileName;
                Messenger.Default.Send(new ImageThumbSelectedEvent { FileName = fileName, Index = index });
            }
        }

        /// <summary>
        /// Toggles a server thumbnail between included and excluded, then broadcasts the whole
        /// excluded list.
        /// </summary>
        private void ImageThumbDbSelected(string fileName)
        {
            var index = ImageThumbDbCollection.First(x => x.FileName == fileName).Index;

            //reversed check
            ImageThumbDbCollection[index].ExcludeVisibility = ImageThumbDbCollection[index].ExcludeVisibility == Visibility.Visible
                ? Visibility.Hidden : Visibility.Visible;
            
            // Both visibilities flip together, so exactly one of them is Visible after each click,
            // as long as they started opposite.
            ImageThumbDbCollection[index].IncludeVisibility = ImageThumbDbCollection [index].IncludeVisibility == Visibility.Hidden
                ? Visibility.Visible : Visibility.Hidden;

            if(ImageThumbDbCollection[index].IncludeVisibility == Visibility.Visible)
            {
                ImageThumbDbCollection[index].ToolTip = ImageThumbDbCollection[index].Title + includedTooltip;
                // List entries are Titles, so adding and removing work by Title.
                excludedImagesFromPendingTrainingList.Remove(ImageThumbDbCollection[index].Title);
            }
            else
            {
                ImageThumbDbCollection[index].ToolTip = ImageThumbDbCollection[index].Title + excludedTooltip;
                excludedImagesFromPendingTrainingList.Add(ImageThumbDbCollection[index].Title);
            }

            Messenger.Default.Send(new ExcludedImagesListChangedEvent() { ExcludedImagesList = excludedImagesFromPendingTrainingList });
        }

        /// <summary>
        /// Paints every local thumbnail DarkSlateGray, then the chosen one DarkCyan. An
        /// out-of-range index changes nothing.
        /// </summary>
        private void DrawThumbnailSelectionBorder(int index)
        {
            if (index < filesInFolderCount)
            {
                for (int i = 0; i < filesInFolderCount; i++)
                {
                    ImageThumbCollection[i].BrushColor = Brushes.DarkSlateGray;
                }

                ImageThumbCollection[index].BrushColor = Brushes.DarkCyan;
            }
        }

        #endregion

        #region Public Properties
        public ObservableCollection<ImageThumbItem> ImageThumbCollection
        {
            get => imageThumbCollection;
            set
            {
                imageThumbCollection = value;
                RaisePropertyChanged(() => ImageThumbCollection);
            }
        }

        public ObservableCollection<ImageThumbItem> ImageThumbDbCollection
        {
            get => imageThumbDbCollection;
            set
            {
                imageThumbDbCollection = value;
                RaisePropertyChanged(() => ImageThumbDbCollection);
            }
        }


        public Visibility ImageThumbsVisibility
        {
            get => imageThumbsVisibility;
            set
            {
                imageThumbsVisibility = value;
                RaisePropertyChanged(() => ImageThumbsVisibility);
            }
        }

        public ObservableCollection<string> DeviceVersionsList
        {
            get => deviceVersionsList;
            set
            {
                // Compares by reference, so assigning a different collection with the same items
                // still raises the change.
                if (deviceVersionsList == value)
                {
                    return;
                }
                deviceVersionsList = value;

                RaisePropertyChanged(() => DeviceVersionsList);
            }
        }

        /// <summary>
        /// When a device is selected, a new version fetches the image list for project
        /// "device_version" (for example "D1" and "v2" give "D1_v2"). Each server thumbnail then
        /// shows the marker only if its cached name appears in that list. A null or empty list
        /// leaves the markers as they were.
        /// </summary>
        public string SelectedDeviceVersion
        {
            get => selectedDeviceVersion;
            set
            {
                if (selectedDeviceVersion == value)
                {
                    return;
                }

                selectedDeviceVersion = value;
                RaisePropertyChanged(() => SelectedDeviceVersion);

                if(selectedDevice != null)
                {
                    var projectName = selectedDevice.Name + "_" + selectedDeviceVersion;
                    deviceTrainedVersionImageList = ListData(projectName, null);

                    if(ImageThumbDbCollection != null)
                    {
                        if (deviceTrainedVersionImageList != null)
                        {
                            if(deviceTrainedVersionImageList.Count > 0)
                            {
                                foreach(var imageThumb in ImageThumbDbCollection)
                                {
                                    bool presentOnServerDb = deviceTrainedVersionImageList.Select(x => serverName + "_" + x.Name).Contains(Path.GetFileNameWithoutExtension(imageThumb.FileName));
                                    imageThumb.IsSelectedVersionVisible = presentOnServerDb;

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the selection handlers and InitializeImageThumbCollection write this property.
        /// </summary>
        public string LocalImageThumbSelected
        {
            get => localImageThumbSelected;
            set
            {
                localImageThumbSelected = value;
                RaisePropertyChanged(() => LocalImageThumbSelected);
            }
        }

        public int SelectedImageThumbCollectionIndex
        {
            get => selectedImageThumbCollectionIndex;
            set
            {
                selectedImageThumbCollectionIndex = value;
                RaisePropertyChanged(() => SelectedImageThumbCollectionIndex);
            }
        }


        public uint PublicServerImagesCount
        {
            get => publicServerImagesCount;
            set
            {
                publicServerImagesCount = value;
                RaisePropertyChanged(() => PublicServerImagesCount);
            }
        }

        public uint PrivateServerImagesCount
        {
            get => privateServerImagesCount;
            set
            {
                privateServerImagesCount = value;
                RaisePropertyChanged(() => PrivateServerImagesCount);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Blocks the calling thread on the async device query. The failure surfaces through Result
        /// as an AggregateException, and its message is the one reported. The local serverName
        /// keeps the full setting, scheme included, unlike the field of the same name.
        /// </summary>
        private void GetDevices()
        {
            uint serverPort = Settings.Default.ServerPort;
            string serverName = Settings.Default.ServerName;
            Cursor.Wait(true);
            try
            {
                Task<List<string>> getDevicesTask = Task.Run(async () => await mlServer.GetAvailableDevicesAsync(serverName, serverPort));
                devices = getDevicesTask.Result;
                UpdateDeviceVersion();
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
            }
            finally
            {
                Cursor.Wait(false);
            }
        }

        /// <summary>
        /// Builds the version list from device names such as "D1_v3", which gives "v3" when the
        /// selected device is "D1". Matching uses Contains, so "D10_v1" also counts for "D1". With
        /// no selected device or no devices, the list ends up empty and the version becomes "".
        /// </summary>
        private void UpdateDeviceVersion()
        {
            DeviceVersionsList.Clear();

            if (devices == null)
            {
                return;
            }

            foreach (string deviceName in devices)
            {
                var splitedDeviceName = deviceName?.Split('_');
                if(splitedDeviceName != null)
                {
                    if(splitedDeviceName.Length >= 2 && selectedDevice != null)
                    {
                        if (splitedDeviceName[0].Contains(selectedDevice.Name))
                        {
                            DeviceVersionsList.Add(splitedDeviceName[1]);
                        }
                    }
                }
            }

            // The Clear and Add calls above went to the old instance. Assigning a sorted copy
            // through the property raises the change notification for the new list. Sorting is by
            // string, so "v9" comes before "v10".
            DeviceVersionsList = new ObservableCollection<string>(DeviceVersionsList.OrderByDescending(i => i));

            if (DeviceVersionsList.Count > 0)
            {
                if(!DeviceVersionsList.Contains(SelectedDeviceVersion))
                {
                    // Keeps the current version if it is still offered; otherwise it picks the
                    // first after sorting. Because this goes through the setter, it can trigger a
                    // trained-list fetch.
                    SelectedDeviceVersion = DeviceVersionsList[0];
                }
            }
            else
            {
                SelectedDeviceVersion = string.Empty;
            }
        }

        /// <summary>
        /// Queries the train server by project name when one is given, otherwise by class name.
        /// Returns null after sending a notification, either when the call throws or when the
        /// server returns no list.
        /// </summary>
        private List<MetaDataItem> ListData(string projectName, string className)
        {
            List<MetaDataItem> metaDataList = null;

            uint trainServerPort = Settings.Default.TrainServerPort;
            string trainServerName = Settings.Default.TrainServerName;

            var projectDetails = new ProjectDetails();

            if (projectName != null)
                projectDetails.ProjectName = projectName; //class name for now. This will change
            else
                 projectDetails.ClassName = className;

            try
            {
                WebService webService = new WebService(trainServerName, trainServerPort, null); //null=no log window for now 
                metaDataList = webService.ListMetaData(projectDetails);

                if (metaDataList == null)
                {
                    Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Warning, "There are no images for this training set."));
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
            }
            return metaDataList;
        }

        /// <summary>
        /// Downloads an image and its segmentation and keypoint images at the configured size,
        /// saves all three, builds the overlay, and returns the server's UserTag as the hash.
        /// Returns null if any of the three is missing or the call fails. A failure whose message
        /// says the data are private is not reported.
        /// </summary>
        private string SaveImageSegmentationKeypointFiles(string imageName, string outputImageFileName, string outputSegmentationImageFileName, string outputKeypointImageFileName)
        {

            uint trainServerPort = Settings.Default.TrainServerPort;
            string trainServerName = Settings.Default.TrainServerName;

            int desiredSizeX = Settings.Default.ImageWidth;
            int desiredSizeY = Settings.Default.ImageHeight;

            ProjectDetails projectDetails = new ProjectDetails() {
                DataName = imageName,
                DesiredSizeX = desiredSizeX,
                DesiredSizeY = desiredSizeY
            };
            try
            {
                WebService webService = new WebService(trainServerName, trainServerPort, null); //null=no log window for now 
                DataItem dataItem = webService.GetData(projectDetails); //download image, segmentation, keypoint
                
                if(dataItem != null)
                {
                    if(dataItem.Image == null || dataItem.SegmentationImage == null || dataItem.KeyPointImage == null)
                    {
                        Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Warning, "The image, segmentation or keypoint is not available."));
                        return null;
                    }

                    dataItem.Image.Save(outputImageFileName);
                    dataItem.SegmentationImage.Save(outputSegmentationImageFileName);
                    dataItem.KeyPointImage.Save(outputKeypointImageFileName);
                    var imageHash = dataItem.UserTag;

                    CreateOverlay(outputImageFileName, outputSegmentationImageFileName, outputKeypointImageFileName, desiredSizeX, desiredSizeY);

                    return imageHash;
                }  

                Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Warning, "The image, segmentation or keypoint not available."));
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("bad request : No data were found. Perhaps the data are private"))
                {
                    Messenger.Default.Send(new NotificationEvent(SegmentationData.Events.AlertLevel.Error, ex.Message));
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a three-channel mask in OpenCV's BGR order (blue empty, green from the keypoints,
        /// red from the segmentation). Both masks are histogram-equalized, and the result is
        /// blended with the image and written beside it with "f" added to the path. AddWeighted
        /// needs the image and the mask to have the same size and type, so the image file must be a
        /// 3-channel 8-bit image at the requested size.
        /// </summary>
        private void CreateOverlay(string imageFileName, string segmentationImageFileName, string keypointImageFileName, int desiredSizeX, int desiredSizeY)
        {
            var overlaySize = new OpenCvSharp.Size(desiredSizeX, desiredSizeY);
            Mat overlay = Mat.Zeros(overlaySize, MatType.CV_8UC3);
            var zeroMat = (Mat)Mat.Zeros(overlaySize, MatType.CV_8UC1);


            Mat clsImg = Cv2.ImRead(segmentationImageFileName, ImreadModes.Grayscale);
            Cv2.EqualizeHist(clsImg, clsImg);

            Mat kptImg = Cv2.ImRead(keypointImageFileName, ImreadModes.Grayscale);
            Cv2.EqualizeHist(kptImg, kptImg);

            Mat[] colors = { zeroMat, kptImg, clsImg};

            Cv2.Merge(colors, overlay);

            // Equal weights average the two inputs; for example, an image value of 200 and a mask
            // value of 100 give 150.
            double alpha = 0.5;
            var beta = (1.0 - alpha);
            var image = Cv2.ImRead(imageFileName, ImreadModes.AnyColor);
            Cv2.AddWeighted(image, alpha, overlay, beta, 0.0, overlay);

            Cv2.ImWrite(imageFileName + "f", overlay);
            overlay.Dispose();
            zeroMat.Dispose();
            clsImg.Dispose();
            kptImg.Dispose();
            image.Dispose();

        }

        #endregion
    }
}
