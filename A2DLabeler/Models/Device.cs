using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SegmenterData.Interfaces;

namespace SegmenterZoom.Models
{
    /// <summary>
    /// A device type with the segments and keypoints to label on its images.
    /// </summary>
    public class Device : IDevice
    {
        /// <summary>
        /// Used when reading devices from JSON; IsReadOnly then comes from the JSON, false if
        /// absent.
        /// </summary>
        public Device()
        {
        }

        public Device(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
        }

        public string Name { get; set; }

        /// <summary>
        /// In the default device config, Segments equals the length of each segment list: 2.
        /// </summary>
        public int Segments { get; set; }

        public ObservableCollection<string> SegmentNameList { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Colours as strings such as "#660066" in the default config.
        /// </summary>
        public List<string> SegmentColors { get; set; } = new List<string>();

        public List<float> SegmentWeights { get; set; } = new List<float>();

        // Built from the segment lists after loading, so not stored with the device.
        [JsonIgnore]
        public ObservableCollection<IDeviceSegment> DeviceSegments { get; set; } = new ObservableCollection<IDeviceSegment>();

        public void AddDeviceSegment(IDeviceSegment deviceSegment)
        {
            DeviceSegments.Add(deviceSegment);
        }

        /// <summary>
        /// Likewise in the default config, 3 keypoints come with 3 keypoint weights.
        /// </summary>
        public int Keypoints { get; set; }

        public int KeypointDiameter { get; set; }

        public List<float> KeypointWeights { get; set; } = new List<float>();

        public string TrainingTarget { get; set; }

        public bool IsReadOnly { get; set; }

        public float PixelSize { get; set; }
    }
}
