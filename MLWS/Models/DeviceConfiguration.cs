/*
 * Describes one device model's configuration: name, target, preconfigured flag, pixel size, and
 * settings for each class and keypoint. It is the element type of
 * IWebService.GetDeviceConfiguration and of Data.DeviceConfigurationList, and it is the argument
 * of CreateDevice.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MLWS.Models
{
    public class DeviceConfiguration
    {
        /// <summary>
        /// Not mandatory
        /// Can help set device details
        /// </summary>
        [JsonProperty(PropertyName = "device_name")]
        public string DeviceName { get; set; }
        /// <summary>
        /// Not mandatory
        /// Can help set device details
        /// </summary>
        [JsonProperty(PropertyName = "target_name")]
        public string TargetName { get; set; }
        /// <summary>
        /// Not mandatory
        /// Can help set device details
        /// </summary>
        [JsonProperty(PropertyName = "preconfigured")]
        public bool Preconfigured { get; set; }
        [JsonProperty(PropertyName = "pixel_size")]
        public float PixelSize { get; set; }
        /// <summary>
        /// Names, colors and weights are separate lists, and nothing here ties their lengths
        /// together. Any pairing by index depends on whoever fills them.
        /// </summary>
        [JsonProperty(PropertyName = "class_names")]
        public List<string> ClassNames { get; set; }
        [JsonProperty(PropertyName = "class_colors")]
        public List<string> ClassColors { get; set; }
        [JsonProperty(PropertyName = "class_weights")]
        public List<float> ClassWeights { get; set; }
        [JsonProperty(PropertyName = "keypoint_names")]
        public List<string> KeypointNames { get; set; }
        [JsonProperty(PropertyName = "keypoint_colors")]
        public List<string> KeypointColors { get; set; }
        [JsonProperty(PropertyName = "keypoint_weights")]
        public List<float> KeypointWeights { get; set; }
        [JsonProperty(PropertyName = "keypoint_radius")]
        public List<float> KeypointRadius { get; set; }
    }
}
