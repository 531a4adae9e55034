/*
 * Request body for project and data calls. It holds both a DataNames list and a single DataName,
 * plus a target size.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MLWS.Models
{
    public class ProjectDetails
    {
        [JsonProperty(PropertyName = "project_name")]
        public string ProjectName { get; set; }
        [JsonProperty(PropertyName = "class_name")]
        public string ClassName { get; set; }
        [JsonProperty(PropertyName = "data_names")]
        public List<string> DataNames { get; set; }
        [JsonProperty(PropertyName = "data_name")]
        public string DataName { get; set; }
        /// <summary>
        /// The properties are named DesiredSizeX and DesiredSizeY, but their JSON keys are resize_x
        /// and resize_y.
        /// </summary>
        [JsonProperty(PropertyName = "resize_x")]
        public int DesiredSizeX { get; set; }
        [JsonProperty(PropertyName = "resize_y")]
        public int DesiredSizeY { get; set; }
    }
}
