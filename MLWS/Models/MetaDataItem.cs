/*
 * Metadata for one stored data item, returned by IWebService.ListMetaData and Data.MetaDataList.
 * It holds name, index, class, integer width and height, pixel size, type and tags.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class MetaDataItem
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
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }
        /// <summary>
        /// The JSON key is private_tag, but the property is named Private.
        /// </summary>
        [JsonProperty(PropertyName = "private_tag")]
        public bool Private { get; set; }
        /// <summary>
        /// The timestamp is kept as a string; no date parsing happens here.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public string TimeStamp { get; set; }
    }
}
