/*
 * Keeps a thumbnail strip in step with a data loader that arrives over the MVVM Light messenger.
 * When a loader arrives or a device is chosen, the collection is refilled with one hidden
 * placeholder per image, so collection indices match the loader's image indices. Thumbnail load
 * events then build real thumbnails for the requested window and turn every item outside it back
 * into a placeholder. Navigation and rasterization events refresh the label overlay of single
 * items. A hidden IncludeVisibility marks an item that still has to be generated.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using SegmenterZoom.Utilities;
using SegmenterZoom.ViewModel;
using SegmentationData.DataLoaders;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cursor = SegmenterZoom.Utilities.Cursor;
using DataLoaderLabeling = SegmentationData.DataLoaders.DataLoaderLabeling;

namespace SegmenterZoom.ViewModel
{
    public class OptimizedImageThumbsViewModel : ImageThumbsGenericViewModel
    {
        /// <summary>
        /// Set only by ReceiveDataLoader; while it is null, thumbnail loading and navigation
        /// handling do nothing.
        /// </summary>
        private DataLoaderIol dataLoader;

        public OptimizedImageThumbsViewModel()
        {
            ImageThumbCollection = new ObservableCollection<ImageThumbItem>();
            // Each handler is registered against this instance on the default messenger, so events
            // reach it as soon as it is constructed.
            Messenger.Default.Register<DataLoaderReadyEvent>(this, ReceiveDataLoader);
            Messenger.Default.Register<ThumbnailLoadEvent>(this, LoadThumbnails);
            Messenger.Default.Register<RasterizationEvent>(this, ReceiveRasterization);
        }

        /// <summary>
        /// Invoked without a null check during navigation, right after the selected index changes,
        /// so it must be assigned before the first navigation event arrives.
        /// </summary>
        public Action ScrollAction { get; set; }

        protected void ReceiveDataLoader(DataLoaderReadyEvent dataLoaderReadyEvent)
        {
            // A direct cast, so a loader of another type throws InvalidCastException here; on
            // success every existing thumbnail is discarded for fresh placeholders.
            dataLoader = (DataLoaderIol)dataLoaderReadyEvent.DataLoader;
            InitializeImageThumbCollection();
        }

        /// <summary>
        /// Runs as async void because it is a messenger handler; any failure inside the window is
        /// caught and only changes the closing message.
        /// </summary>
        private async void LoadThumbnails(ThumbnailLoadEvent thumbnailLoadEvent)
        {
            if (dataLoader == null)
            {
                return;
            }
            Messenger.Default
                .Send(new LoadingStartedEvent()
                    {
                        LoadingMessage = "Loading the thumbnails...",
                        LoadingSpinnerVisibility = Visibility.Visible
                    });
            string endMessage = "Thumbnails loaded";
            try
            {
                // MaxIndex is inclusive and endIndex exclusive: with MinIndex -3, MaxIndex 20 and
                // 15 images, the window becomes 0 to 15, covering indices 0..14.
                int startIndex = Math.Max(thumbnailLoadEvent.MinIndex, 0);
                int endIndex = Math.Min(thumbnailLoadEvent.MaxIndex + 1, dataLoader.TotalImages);
                // remove thumbnails that are out of the viewing range to save memory
                for (int i = 0; i < dataLoader.TotalImages; i++)
                {

                    // Relies on the collection holding TotalImages items, as
                    // InitializeImageThumbCollection sets up; an item outside the window is
                    // replaced by a hidden placeholder, dropping its view model and image data
                    // until it comes back into range.
                    if (i < startIndex || i >= endIndex)
                    {
                        if (ImageThumbCollection[i] != null)
                        {
                            ImageThumbItem placeholder = new ImageThumbItem();
                            placeholder.IncludeVisibility = Visibility.Hidden;
                            ImageThumbCollection[i] = placeholder;
                        }
                    }
                }
                // Only items still marked hidden inside the window are generated, so thumbnails
                // already built are kept.
                await GenerateThumbnails(startIndex, endIndex);
            }
            catch (Exception e)
            {
                Console.WriteLine("Thumbnail load failed: {0}", e.Message);
                endMessage = "Thumbnail load failed: " + e.Message;
            }

            // Sent on both success and failure, so the loading indicator started above is always
            // ended.
            Messenger.Default.Send(new LoadingEndedEvent()
            {
                Message = endMessage
            });
        }

        /// <summary>
        /// On navigation the new thumbnail is generated first if it is still a placeholder, then
        /// selected, scrolled to and marked, and only then is the previous image's label overlay
        /// refreshed. Any exception, such as an index outside the collection, is only written to
        /// the console.
        /// </summary>
        protected override async void ReceiveImageMainSelectedEvent(NavigationEvent imageMainSelectedEvent)
        {
            if (dataLoader != null)
            {
                try
                {
                    int index = imageMainSelectedEvent.ImageIndex;

                    if (ImageThumbCollection[index].IncludeVisibility == Visibility.Hidden)
                    {
                        await GenerateThumbnail(index);
                    }
                    SelectedImageThumbCollectionIndex = index;
                    ScrollAction.Invoke();
                    SelectThumbnailItem(index);

                    // UpdateThumbnail returns at once for an index outside the collection, such as
                    // -1.
                    await UpdateThumbnail(imageMainSelectedEvent.OldImageIndex);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Thumbnail load failed: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Only the selected thumbnail's label overlay is refreshed after a rasterization.
        /// </summary>
        private async void ReceiveRasterization(RasterizationEvent rasterEvent)
        {
            await UpdateThumbnail(SelectedImageThumbCollectionIndex);
        }

        private async Task GenerateThumbnails(int startIndex, int endIndex)
        {
            // All thumbnails in the window are generated concurrently; if any one fails, WhenAll
            // rethrows and LoadThumbnails reports the failure.
            List<Task> tasks = new List<Task>();
            for (int i = startIndex; i < endIndex; i++)
            {
                if (ImageThumbCollection[i].IncludeVisibility == Visibility.Hidden)
                {
                    Task task = GenerateThumbnail(i);
                    tasks.Add(task);
                }
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Upper bound handed to ComputeThumbnailSize for thumbnail and tooltip dimensions.
        /// </summary>
        const int toolTipMaxSize = 512;
        /// <summary>
        /// Loads the image and segmentation pair off the calling thread, scales both to one size,
        /// and replaces the entry at i with a visible item. Each early return leaves the hidden
        /// placeholder in place, so a later load request tries that index again.
        /// </summary>
        private async Task GenerateThumbnail(int i)
        {
            // Get the two (possibly null) IImage instances for the main image and the segmentation map. 
            // Running in a task to prevent UI glitches.
            (var image, var imageSeg) = await Task.Run(() =>
            {
                return this.dataLoader.GetImage(i);
            });
            // The direct cast throws for a non-Image instance, and that exception reaches the
            // caller's catch.
            if (image == null || ((DataLoaderLabeling.Image)image).RawData == null)
            {
                return;
            }
            // Compute the size for the thumbnail
            var thumbnailSize = ImageThumbnailUtil.ComputeThumbnailSize(image, toolTipMaxSize);

            var primitive = image as DataLoaderLabeling.Image;
            // Convert the main image to a thumbnail. 
            string thumbnailpath = "";
            byte[] sourceBytes = ImageThumbnailUtil.CreateThumbnail(
                primitive,
                thumbnailSize.Width,
                thumbnailSize.Height);
            
            if (sourceBytes == null)
            {
                return;
            }
            var thumbnailImage = new DataLoaderLabeling.Image(
                imageBytes: sourceBytes,
                sourceImage: null,
                name: thumbnailpath,
                width: thumbnailSize.Width,
                height: thumbnailSize.Height,
                primitiveType: primitive.PrimitiveType
                );
            DataLoaderLabeling.Image thumbnailImageSeg = null;
            
            // The segmentation map is scaled to the main image's thumbnail size so the overlay
            // lines up with it.
            if (imageSeg != null)
            {
                // Convert the segmentation map to a thumbnail.
                byte[] sourceBytesSeg = ImageThumbnailUtil.CreateThumbnail(
                    ((DataLoaderLabeling.Image)imageSeg),
                    thumbnailSize.Width,
                    thumbnailSize.Height);
                // A failed segmentation thumbnail drops the whole item, not just its overlay.
                if (sourceBytesSeg == null)
                {
                    return;
                }
                thumbnailImageSeg = new DataLoaderLabeling.Image(
                    imageBytes: sourceBytesSeg,
                    sourceImage: null,
                    name: thumbnailpath,
                    width: thumbnailSize.Width,
                    height: thumbnailSize.Height,
                    primitiveType: ((DataLoaderLabeling.Image)imageSeg).PrimitiveType
                    );
            }

            var imageViewerVM = new ImageViewerViewModel()
            {
                CurrentImageRawData = thumbnailImage.Source,
                CurrentLabelRawData = thumbnailImageSeg != null ? thumbnailImageSeg.Source : null,
                TooltipWidth = thumbnailSize.Width,
                TooltipHeight = thumbnailSize.Height
            };
            // Label colors come from the device segments of the loader's current series.
            imageViewerVM.SetColors(dataLoader.GetCurrentSeries().DeviceSegments);
            var item = new ImageThumbItem()
            {
                ImageViewerVM = imageViewerVM,
                Index = i,
                ToolTip = (i + 1).ToString(),
                Title = (i + 1).ToString(),
                FileName = image.Name,
                IsSelected = false,
                IncludeVisibility = Visibility.Visible
            };

            // Keeps the highlight when the selected index is generated after it was selected.
            if (SelectedImageThumbCollectionIndex == item.Index)
            {
                item.IsSelected = true;
            }
            ImageThumbCollection[i] = item;
        }

        /// <summary>
        /// Reloads only the segmentation image for index i and swaps its source into the existing
        /// item's view model, leaving the main image as it is.
        /// </summary>
        public async Task UpdateThumbnail(int i)
        {
            if (dataLoader == null ||
                i < 0 ||
                i >= ImageThumbCollection.Count)
            {
                return;
            }
            var imageSeg = await Task.Run(() =>
            {
                return this.dataLoader.GetImage(i).Item2;
            });
            if (imageSeg != null)
            {
                var thumbnailSize = ImageThumbnailUtil.ComputeThumbnailSize(imageSeg, toolTipMaxSize);
                var thumbnailImage = new DataLoaderLabeling.Image(
                    ImageThumbnailUtil.CreateThumbnail(imageSeg as DataLoaderLabeling.Image, thumbnailSize.Width, thumbnailSize.Height),
                    null, "", thumbnailSize.Width, thumbnailSize.Height, (imageSeg as DataLoaderLabeling.Image).PrimitiveType);
            }
            // A placeholder has no ImageViewerVM, so nothing changes until that item has been
            // generated.
            var item = ImageThumbCollection[i];
            if (item != null &&
               item.ImageViewerVM != null &&
               imageSeg != null &&
               imageSeg.Source != null)
            {
                item.ImageViewerVM.CurrentLabelRawData = imageSeg.Source;
            }
        }

        private ObservableCollection<ImageThumbItem> imageThumbCollection;
        public ObservableCollection<ImageThumbItem> ImageThumbCollection
        {
            get { return imageThumbCollection; }
            set
            {
                this.imageThumbCollection = value;
                this.RaisePropertyChanged(() => ImageThumbCollection);
            }
        }

        private Visibility imageThumbsVisibility = Visibility.Hidden;
        public Visibility ImageThumbsVisibility
        {
            get { return imageThumbsVisibility; }
            set
            {
                this.imageThumbsVisibility = value;
                this.RaisePropertyChanged(() => ImageThumbsVisibility);
            }
        }

        private string localImageThumbSelected = "";
        public string LocalImageThumbSelected
        {
            get { return localImageThumbSelected; }
            set
            {
                this.localImageThumbSelected = value;
                this.RaisePropertyChanged(() => LocalImageThumbSelected);
            }
        }

        private int selectedImageThumbCollectionIndex = 0;
        /// <summary>
        /// Assigning -1 or the current value changes nothing and raises no notification.
        /// </summary>
        public int SelectedImageThumbCollectionIndex
        {
            get { return selectedImageThumbCollectionIndex; }
            set
            {
                if (value == selectedImageThumbCollectionIndex)
                {
                    return;
                }
                if (value != -1)
                {

                    selectedImageThumbCollectionIndex = value;
                    RaisePropertyChanged("SelectedImageThumbCollectionIndex");

                }
            }
        }

        protected override void ReceiveShowImageThumbsEvent(ShowImageThumbsEvent showEvent)
        {
            ImageThumbsVisibility = showEvent.Show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only stores the pattern and folder path in fields of the base class; it doesn't reload
        /// thumbnails.
        /// </summary>
        protected override void ReceiveImageThumbsFolderEvent(ImageThumbsFolderEvent folderEvent)
        {
            searchPattern = folderEvent.SearchPattern;
            folderPath = folderEvent.FolderPath;
        }

        /// <summary>
        /// Shows the wait cursor, then refills the collection with TotalImages hidden placeholders.
        /// Errors are sent as a NotificationEvent. Afterwards the selection is reset to 0 when
        /// there is at least one item, and the cursor is restored.
        /// </summary>
        private void InitializeImageThumbCollection()
        {
            Cursor.Wait(true);
            try
            {
                ImageThumbCollection.Clear();
                int i = 0;
                int count = dataLoader.TotalImages;
                while (i < count)
                {
                    var placeholder = new ImageThumbItem();
                    placeholder.IncludeVisibility = Visibility.Hidden;
                    ImageThumbCollection.Add(placeholder);
                    i++;
                }
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, e.Message));
            }
            finally
            {
                if (ImageThumbCollection.Count() > 0)
                {
                    // If the index is already 0, the setter raises no change notification.
                    SelectedImageThumbCollectionIndex = 0;
                }
                Cursor.Wait(false);
            }
        }


        /// <summary>
        /// The device is stored even when no loader is present yet; the collection is rebuilt only
        /// when both exist, which discards all current thumbnails.
        /// </summary>
        protected override void ReceiveDeviceSelectionEvent(DeviceSelectionEvent deviceEvent)
        {
            selectedDevice = deviceEvent.Device;
            if (dataLoader == null ||
                    deviceEvent.Device == null)
            {
                return;
            }
            InitializeImageThumbCollection();
        }

        /// <summary>
        /// Clears the selection flag on every item and sets it only at index; an index outside the
        /// collection leaves nothing selected.
        /// </summary>
        private void SelectThumbnailItem(int index)
        {
            for (int i = 0; i < ImageThumbCollection.Count; i++)
            {
                if (ImageThumbCollection[i] != null)
                {
                    if (imageThumbCollection[i].IsSelected)
                    {
                        imageThumbCollection[i].IsSelected = false;
                    }
                    if (index == i)
                    {
                        imageThumbCollection[i].IsSelected = true;
                    }
                }
            }
        }
    }
}
