using SegmenterData.Interfaces;

namespace SegmentationData.Events
{
    public class DeviceSelectionEvent
    {
        public IDevice Device { get; set; }
    }
}
