using Newtonsoft.Json;

namespace MLWS.Models
{
    /// <summary>
    /// Property names differ from the JSON keys, e.g. PreconfiguredProject is "preconfigured" and
    /// Threshold is "eval_threshold". Threshold is a plain float, so by default an unset value is
    /// still written as 0 even though it is not mandatory.
    /// </summary>
    public class ApplyParams
    {
        /// <summary>
        /// Project name which is to be used for weights
        /// </summary>
        [JsonProperty(PropertyName = "project_name")]
        public string ProjectName { get; set; }
        /// <summary>
        /// Name of the device-type model we wish to train (or retrain).
        /// </summary>
        [JsonProperty(PropertyName = "target_name")]
        public string TargetName { get; set; }
        /// <summary>
        /// Log messages for retraining continuation
        /// </summary>
        [JsonProperty(PropertyName = "target_logs")]
        public string TargetLogs { get; set; }
        /// <summary>
        /// True if old project must be overwritten.
        /// </summary>
        [JsonProperty(PropertyName = "overwrite")]
        public bool Overwrite { get; set; }
        /// <summary>
        /// True if we use a preconfigured generic model.
        /// </summary>
        [JsonProperty(PropertyName = "preconfigured")]
        public bool PreconfiguredProject { get; set; }
        /// <summary>
        /// Not mandatory
        /// </summary>
        [JsonProperty(PropertyName = "eval_threshold")]
        public float Threshold { get; set; }
    }
}
