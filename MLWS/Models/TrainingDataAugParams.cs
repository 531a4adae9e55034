/*
 * Data augmentation settings, sent in a Training request under the augmentation_parameters key.
 * Rotation, flips and translation default to zero or false. Brightness, contrast, noise, blur,
 * scale and occlusion have nonzero defaults.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace MLWS.Models
{
    public class TrainingDataAugParams
    {
        [JsonProperty(PropertyName = "augment_rotation")]
        public float AugmentRotation { get; set; }
        [JsonProperty(PropertyName = "augment_flip_x")]
        public bool AugmentFlipX { get; set; }
        [JsonProperty(PropertyName = "augment_flip_y")]
        public bool AugmentFlipY { get; set; }
        [JsonProperty(PropertyName = "augment_trans_x")]
        public float TranslateX { get; set; }
        [JsonProperty(PropertyName = "augment_trans_y")]
        public float TranslateY { get; set; }
        [JsonProperty(PropertyName = "augment_brightness")]
        public float AugmentBrightness { get; set; } = 0.30f;
        [JsonProperty(PropertyName = "augment_contrast")]
        public float AugmentContrast { get; set; } = 0.25f;
        /// <summary>
        /// SnrPossionMin and SnrPossionMax default to 7 and 40. The 40 is an int literal that is
        /// widened to float.
        /// </summary>
        [JsonProperty(PropertyName = "snr_poisson_min")]
        public float SnrPossionMin { get; set; } = 7.0f;
        [JsonProperty(PropertyName = "snr_poisson_max")]
        public float SnrPossionMax { get; set; } = 40;
        /// <summary>
        /// Each instance gets its own new { 1, 3 } list, so changing one object's list does not
        /// affect another's.
        /// </summary>
        [JsonProperty(PropertyName = "blur_kernel_sizes")]
        public List<int> BlurKernelSizes { get; set; } = new List<int> { 1, 3 };
        /// <summary>
        /// ScaleMin and ScaleMax default to 0.90 and 1.05, a range that includes 1.
        /// </summary>
        [JsonProperty(PropertyName = "scale_min")]
        public float ScaleMin { get; set; } = 0.90f;
        [JsonProperty(PropertyName = "scale_max")]
        public float ScaleMax { get; set; } = 1.05f;
        [JsonProperty(PropertyName = "occlude_threshold")]
        public float OccludeThreshold { get; set; } = 0.5f;
    }
}
