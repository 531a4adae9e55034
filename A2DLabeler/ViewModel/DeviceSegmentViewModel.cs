/*
 * Copies an IDeviceSegment's name and color once at construction; the plain properties raise no
 * change notifications.
 */
using GalaSoft.MvvmLight;
using SegmenterData.Interfaces;

namespace SegmenterZoom.ViewModel
{
    public class DeviceSegmentViewModel : ViewModelBase
    { 
        public string Name { get; set; }

        public string Color { get; set; }

        public DeviceSegmentViewModel(IDeviceSegment segment) 
        { 
            Name = segment.Name;
            Color = segment.Color; 
        }
    }
}
