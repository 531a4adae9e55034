/*
 * Wraps one list of anchor points, read from the hyphenated device-anchors JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MLWS.Models
{
    public class DeviceAnchors
    {
        [JsonProperty(PropertyName = "device-anchors")]
        public List<AnchorItem> DeviceAnchorsList { get; set; }
    }
}
