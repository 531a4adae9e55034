/*
 * Describes a detector as a named set of device segments plus keypoint count, diameter and
 * weights, a training target, a float pixel size and a read-only flag.
 */
namespace SegmenterData.Interfaces
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// interface describeing a detector
    /// </summary>
    public interface IDevice
    {
        string Name { get; set; }
        /// <summary>
        /// ObservableCollection, so bound views are notified when segments are added or removed.
        /// </summary>
        ObservableCollection<IDeviceSegment> DeviceSegments { get; set; }
        void AddDeviceSegment(IDeviceSegment deviceSegment);
        int Keypoints { get; set; }
        int KeypointDiameter { get; set; }
        List<float> KeypointWeights { get; set; }
        string TrainingTarget { get; set; }
        bool IsReadOnly { get; }
        float PixelSize { get; set; }
    }
}
