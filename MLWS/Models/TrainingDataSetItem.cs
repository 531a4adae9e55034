using Newtonsoft.Json;

namespace MLWS.Models
{
    /// <summary>
    /// One training sample. The three images travel as Base64 text, and the FileName properties are
    /// excluded from JSON. PixelSize is a plain float, so leaving it unset sends 0.
    /// </summary>
    public class TrainingDataSetItem
    {
        /// <summary>
        /// Base64 string
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }
        // Used only to name the file while sending.
        [JsonIgnore]
        public string ImageFileName { get; set; }
        /// <summary>
        /// Base64 string
        /// </summary>
        [JsonProperty(PropertyName = "segmentation_image")]
        public string Segmentation { get; set; }
        // Used only to name the file while sending.
        [JsonIgnore]
        public string SegmentationFileName { get; set; }
        /// <summary>
        /// Base64 string
        /// </summary>
        [JsonProperty(PropertyName = "keypoint_image")]
        public string Keypoint { get; set; }
        // Used only to name the file while sending.
        [JsonIgnore]
        public string KeypointFileName { get; set; }
        /// <summary>
        /// In nanometers per pixel
        /// </summary>
        [JsonProperty(PropertyName = "pixel_size")]
        public float PixelSize { get; set; }
        [JsonProperty(PropertyName = "data_name")]
        public string DataName { get; set; }
        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }
    }
}
