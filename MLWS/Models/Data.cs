/*
 * One response shape shared by the web service's calls, with regions for inference results,
 * errors, data tags, evaluation, training progress and common fields. Each Base64 string property
 * is bound to a named JSON key. Its neighbouring System.Drawing Image property has no
 * JsonProperty, so it holds a decoded image object next to the text rather than a named key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace MLWS.Models
{
    public class Data
    {
        [JsonProperty(PropertyName = "image")]
        public string ImageBase64 { get; set; }
        public Image Image { get; set; }

        [JsonProperty(PropertyName = "segmentation_image")]
        public string SegmentationImageBase64 { get; set; }
        public Image SegmentationImage { get; set; }

        [JsonProperty(PropertyName = "keypoint_image")]
        public string KeyPointImageBase64 { get; set; }
        public Image KeyPointImage { get; set; }

        /// <summary>
        /// Elements are PoseWithAza. Its properties have no JsonProperty attributes, so they bind
        /// by property name, for example AZA_X.
        /// </summary>
        [JsonProperty(PropertyName = "poses")]
        public List<PoseWithAza> Poses { get; set; }

        #region Api Error & Message

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        /// <summary>
        /// Unlike the other keys here, this one is capitalized "Success", and its value is an int,
        /// not a bool.
        /// </summary>
        [JsonProperty(PropertyName = "Success")]
        public int Success { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string ErrorMessage { get; set; }

        #endregion

        #region Variables for Thin Window and Thin Window Line model
        /// <summary>
        /// PoseWithAza has per-pose DeviceLineY and MaxFrequency properties. DevicelineY and
        /// MaxFrequency here bind the top-level deviceline_y and max_frequency keys instead.
        /// </summary>
        [JsonProperty(PropertyName = "deviceline_y")]
        public float DevicelineY { get; set; }

        [JsonProperty(PropertyName = "max_frequency")]
        public float MaxFrequency { get; set; }
        #endregion

        #region Tags

        [JsonProperty(PropertyName = "appended_data")]
        public List<string> AppendedData { get; set; }

        [JsonProperty(PropertyName = "uploaded_data")]
        public List<string> UploadedData { get; set; }

        [JsonProperty(PropertyName = "updated_data")]
        public List<string> UpdatedData { get; set; }

        [JsonProperty(PropertyName = "deleted_data")]
        public List<string> DeletedData { get; set; }

        /// <summary>
        /// Here the data key is read as plain strings. DataList reads the same key as DataItem
        /// objects, so each class fits a different response shape.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public List<string> Images { get; set; }

        [JsonProperty(PropertyName = "meta_data")]
        public List<MetaDataItem> MetaDataList { get; set; }
        #endregion

        #region Evaluation and Reports Tags

        [JsonProperty(PropertyName = "evaluation_results")]
        public List<EvalDnnItem> EvalDnn { get; set; }

        [JsonProperty(PropertyName = "device_list")]
        public List<DeviceConfiguration> DeviceConfigurationList { get; set; }
        #endregion

        #region Training Tags

        /// <summary>
        /// An int, the same type that IWebService.IsTrainingDone returns.
        /// </summary>
        [JsonProperty(PropertyName = "is_done")]
        public int IsTrainingDone { get; set; }

        [JsonProperty(PropertyName = "messages")]
        public List<string> TrainingStatusMessages { get; set; }

        /// <summary>
        /// The progress and messages lists have the same element types as the two lists in
        /// ProgressData.
        /// </summary>
        [JsonProperty(PropertyName = "progress")]
        public List<ProgressItem> TrainingProgressList { get; set; }
        #endregion

        #region Common Tags
        [JsonProperty(PropertyName = "source_data")]
        public List<string> SourceData { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Each DeviceAnchors entry holds its own list under the device-anchors key, so anchors
        /// arrive as a list of lists.
        /// </summary>
        [JsonProperty(PropertyName = "anchors")]
        public List<DeviceAnchors> DeviceAnchorsList { get; set; }

        [JsonProperty(PropertyName = "user_tag")]
        public string UserTag { get; set; }

        [JsonProperty(PropertyName = "logs")]
        public List<string> Logs { get; set; }
        #endregion
    }
}
