/*
 * One segment of a device: its name, its colour as text and its weight.
 */
using SegmenterData.Interfaces;

namespace SegmenterZoom.Models
{
    public class DeviceSegment : IDeviceSegment
    {
        public string Name { get; set; }

        public string Color { get; set; }

        public float Weight { get; set; }
    }
}
