/*
 * Request body for image inference: the Base64 image with its file name and pixel size, plus the
 * optional tuning values that GetImageInferenceData also takes.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class Lamella
    {
        [JsonProperty(PropertyName = "filename")]
        public string FileName { get; set; }
        [JsonProperty(PropertyName = "pixel_size")]
        public float PixelSize { get; set; }
        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }
        /// <summary>
        /// A uint, so 0, the interface's default, is its lowest value.
        /// </summary>
        [JsonProperty(PropertyName = "anchor_threshold")]
        public uint AnchorThreshold { get; set; }
        [JsonProperty(PropertyName = "direction")]
        public string Direction { get; set; }
        [JsonProperty(PropertyName = "feature_thresholds")]
        public FeatureThresholds FeatureThresholds { get; set; }
        [JsonProperty(PropertyName = "lamella_type")]
        public string LamellaType { get; set; }
        /// <summary>
        /// Nullable, so a range that was never set stays distinct from 0.
        /// </summary>
        [JsonProperty(PropertyName = "refine_pose_range")]
        public float? RefineRange { get; set; }
    }
}
