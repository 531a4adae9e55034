/*
 * JSON model for one anchor point, stored as a float X and Y pair.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class AnchorItem
    {
        [JsonProperty(PropertyName = "X")]
        public float X { get; set; }
        [JsonProperty(PropertyName = "Y")]
        public float Y { get; set; }
    }
}
