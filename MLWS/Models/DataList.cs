/*
 * Response models for calls that return full image records. DataList wraps a list of DataItem
 * under the data key, next to the error and message fields. Each DataItem carries Base64 images
 * and a user tag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace MLWS.Models
{
    public class DataList
    {
        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string ErrorMessage { get; set; }
        [JsonProperty(PropertyName = "data")]
        public List<DataItem> ImageList { get; set; }
    }

    public class DataItem
    {
        [JsonProperty(PropertyName = "image")]
        public string ImageBase64 { get; set; }
        /// <summary>
        /// Image, SegmentationImage and KeyPointImage have no JsonProperty. They hold
        /// System.Drawing images next to the matching Base64 strings.
        /// </summary>
        public Image Image { get; set; }
        [JsonProperty(PropertyName = "segmentation_image")]
        public string SegmentationImageBase64 { get; set; }
        public Image SegmentationImage { get; set; }
        [JsonProperty(PropertyName = "keypoint_image")]
        public string KeyPointImageBase64 { get; set; }
        public Image KeyPointImage { get; set; }
        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }
    }
}
