/*
 * Raw integer intersection and union counts; their ratio is not stored.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class IouItem
    {
        [JsonProperty(PropertyName = "intersection")]
        public int Intersection { get; set; }
        [JsonProperty(PropertyName = "union")]
        public int Union { get; set; }
    }
}
