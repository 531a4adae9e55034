/*
 * Optional feature limits carried by Lamella.FeatureThresholds. Every member is nullable, so a
 * value that was never set stays distinct from 0. Area, aspect ratio, major axis, minor axis and
 * perimeter each have a matching _std key.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class FeatureThresholds
    {
        /// <summary>
        /// Float and nullable here, whereas Lamella's top-level anchor_threshold is a uint, so the
        /// two values are set separately.
        /// </summary>
        [JsonProperty(PropertyName = "anchor_threshold")]
        public float? AnchorThreshold { get; set; }
        [JsonProperty(PropertyName = "area")]
        public float? Area { get; set; }
        [JsonProperty(PropertyName = "area_std")]
        public float? AreaStd { get; set; }
        [JsonProperty(PropertyName = "aspect_ratio")]
        public float? AspectRatio { get; set; }
        [JsonProperty(PropertyName = "aspect_ratio_std")]
        public float? AspectRatioStd { get; set; }
        [JsonProperty(PropertyName = "major_axis")]
        public float? MajorAxis { get; set; }
        [JsonProperty(PropertyName = "major_axis_std")]
        public float? MajorAxisStd { get; set; }
        [JsonProperty(PropertyName = "minor_axis")]
        public float? MinorAxis { get; set; }
        [JsonProperty(PropertyName = "minor_axis_std")]
        public float? MinorAxisStd { get; set; }
        [JsonProperty(PropertyName = "perimeter")]
        public float? Perimeter { get; set; }
        [JsonProperty(PropertyName = "perimeter_std")]
        public float? PerimeterStd { get; set; }
    }
}
