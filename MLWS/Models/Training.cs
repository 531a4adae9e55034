using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace MLWS.Models
{
    /// <summary>
    /// Training request. DataParams, DataAugParams and DataApplyParams may be left null, in which
    /// case their keys are written as null by default.
    /// </summary>
    public class Training
    {
        [JsonProperty(PropertyName = "project_name")]
        public string ProjectName { get; set; }
        [JsonProperty(PropertyName = "class_name")]
        public string ClassName { get; set; }
        [JsonProperty(PropertyName = "data_set")]
        public List<TrainingDataSetItem> DataSetList { get; set; }
        /// <summary>
        /// Optional, NOT Mandatory.
        /// </summary>
        [JsonProperty(PropertyName = "train_parameters")]
        public TrainingDataParams DataParams { get; set; }
        /// <summary>
        /// Optional, NOT Mandatory.
        /// </summary>
        [JsonProperty(PropertyName = "augmentation_parameters")]
        public TrainingDataAugParams DataAugParams { get; set; }
        /// <summary>
        /// Optional, NOT Mandatory.Can be used to retrain old models on new data and other things.
        /// </summary>
        [JsonProperty(PropertyName = "apply_params")]
        public ApplyParams DataApplyParams { get; set; }
        // To hold all the rectangular dimensions of the Segment created. Used to create a rectangular Cutout of the image of the device.
        public Point TopLeftOfAllSegments { get; set; } = new Point();
        /// <summary>
        /// These bounds and the resize sizes have no JsonProperty, so Newtonsoft still writes them
        /// under their C# names unless excluded elsewhere. The bounds start at (0,0).
        /// </summary>
        public Point BottomRightOfAllSegments { get; set; } = new Point();
        public uint ResizeImageWidthTo { get; set; }
        public uint ResizeImageHeightTo { get; set; }
        /// <summary>
        /// Defaults to one GPU and one CPU when the caller sets nothing.
        /// </summary>
        [JsonProperty(PropertyName = "num_gpus")]
        public int NumGpus { get; set; } = 1;
        [JsonProperty(PropertyName = "num_cpus")]
        public int NumCpus { get; set; } = 1;
    }
}
