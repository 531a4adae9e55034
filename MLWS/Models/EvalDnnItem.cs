/*
 * One evaluation result per image, read from the evaluation_results key of Data. It holds Base64
 * images, plus intersection and union counts for segmentation and for keypoints.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MLWS.Models
{
    public class EvalDnnItem
    {
        [JsonProperty(PropertyName = "image")]
        public string ImageBase64 { get; set; }
        [JsonProperty(PropertyName = "segmentation_image")]
        public string SegmentationImageBase64 { get; set; }
        [JsonProperty(PropertyName = "keypoint_image")]
        public string KeyPointImageBase64 { get; set; }
        /// <summary>
        /// Each IouItem stores raw counts. The ratio is Intersection divided by Union, for example
        /// 30 / 40 = 0.75, and it is not stored.
        /// </summary>
        [JsonProperty(PropertyName = "segmentation_ious")]
        public List<IouItem> IouSegmentationList { get; set; }
        [JsonProperty(PropertyName = "keypoint_ious")]
        public List<IouItem> IouKeyPointList { get; set; }
        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }
    }
}
