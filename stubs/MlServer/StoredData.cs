// Stands in for the Microscopy Lab ML web service: one uploaded training image with its labels and meta data.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MlServer
{
    public class StoredData
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }
        [JsonProperty(PropertyName = "class_name")]
        public string ClassName { get; set; }
        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }
        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }
        [JsonProperty(PropertyName = "pixel_size")]
        public float PixelSize { get; set; }
        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }
        [JsonProperty(PropertyName = "private_tag")]
        public bool Private { get; set; }
        [JsonProperty(PropertyName = "timestamp")]
        public string TimeStamp { get; set; }
        [JsonIgnore]
        public string Image { get; set; }
        [JsonIgnore]
        public string SegmentationImage { get; set; }
        [JsonIgnore]
        public string KeyPointImage { get; set; }

        public JObject Images()
        {
            return new JObject
            {
                ["image"] = Image,
                ["segmentation_image"] = SegmentationImage,
                ["keypoint_image"] = KeyPointImage,
                ["user_tag"] = UserTag
            };
        }
    }
}
