/*
 * Event data carrying the newly selected device name as text.
 */
namespace SegmenterZoom.Events
{
    public class SelectedDeviceNameChangedEvent
    {
        public string DeviceName { get; set; }
    }
}
