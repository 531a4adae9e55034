// Stands in for the Microscopy Lab ML web service: one uploaded training image with its labels and the meta data the client lists (MetaDataItem).
using MLWS.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MlServer
{
    public class StoredData : MetaDataItem
    {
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
