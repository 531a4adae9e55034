/*
 * Abstract base that subscribes derived thumbnail view models to four default-messenger events:
 * show/hide, thumbnail folder, device selection and navigation. Each subscription routes to an
 * abstract handler that a subclass overrides. Device, image-list, folder and cache-flag fields are
 * protected state shared with those subclasses.
 */
using GalaSoft.MvvmLight;
using MLWS.Models;
using SegmentationData.Events;
using SegmenterData.Interfaces;
using System;
using System.Collections.Generic;
using SegmenterZoom.Events;
using GalaSoft.MvvmLight.Messaging;

namespace SegmenterZoom.ViewModel
{
    public abstract class ImageThumbsGenericViewModel : ViewModelBase
    {
        protected IDevice selectedDevice;
        protected List<MetaDataItem> deviceTrainedVersionImageList;
        protected List<MetaDataItem> deviceCompleteImageList;

        protected List<ImageThumbItem> deviceImageRawList;

        protected string searchPattern;
        protected string folderPath;
        protected int filesInFolderCount;
        protected List<string> devices;

        protected int receivedFolderEventsCount;

        protected string localAppDataFlagFileName;
        protected string localAppDataFolder;
        protected const string applicationFolder = @"Brimerel Scientific Device Segmenter";
        protected const string cleanImageCacheTrainedFlagFile = @"CleanImageCacheTrained.flg";

        protected abstract void ReceiveShowImageThumbsEvent(ShowImageThumbsEvent showEvent);
        protected abstract void ReceiveImageThumbsFolderEvent(ImageThumbsFolderEvent folderEvent);
        protected abstract void ReceiveDeviceSelectionEvent(DeviceSelectionEvent deviceEvent);
        protected abstract void ReceiveImageMainSelectedEvent(NavigationEvent imageMainSelectedEvent);




        /// <summary>
        /// The registrations bind the overridden handlers, because the delegates are created from
        /// abstract methods and resolve to the subclass implementations.
        /// </summary>
        public ImageThumbsGenericViewModel()
        {
            try
            {
                Messenger.Default.Register<ShowImageThumbsEvent>(this, ReceiveShowImageThumbsEvent);
                Messenger.Default.Register<ImageThumbsFolderEvent>(this, ReceiveImageThumbsFolderEvent);
                Messenger.Default.Register<DeviceSelectionEvent>(this, ReceiveDeviceSelectionEvent);
                Messenger.Default.Register<NavigationEvent>(this, ReceiveImageMainSelectedEvent);
                // Created only after all four registrations succeed; if any Register call throws,
                // this list stays null and the error goes out as a Critical notification instead.
                deviceImageRawList = new List<ImageThumbItem>();
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Critical, e.Message));
            }
        }
    }
}
