/*
 * Training hyperparameters, sent in a Training request under the train_parameters key. Most have
 * defaults, such as batch size 2, learning rate 0.0001 and 500 epochs. ImageSize and both weight
 * lists default to null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MLWS.Models
{
    public class TrainingDataParams
    {
        [JsonProperty(PropertyName = "image_size")]
        public List<int> ImageSize { get; set; }
        [JsonProperty(PropertyName = "batch_size")]
        public int BatchSize { get; set; } = 2;
        [JsonProperty(PropertyName = "learning_rate")]
        public float LearningRate { get; set; } = 0.0001f;
        [JsonProperty(PropertyName = "max_epochs")]
        public int MaxEpochs { get; set; } = 500;
        [JsonProperty(PropertyName = "dropout_keep")]
        public float DropoutKeep { get; set; } = 0.75f;
        [JsonProperty(PropertyName = "class_weights")]
        public List<float> ClassWeights { get; set; }
        [JsonProperty(PropertyName = "keypoint_weights")]
        public List<float> KeypointWeights { get; set; }
        [JsonProperty(PropertyName = "save_frequency")]
        public int SaveFrequency { get; set; } = 50;
        [JsonProperty(PropertyName = "eval_loss_frequency")]
        public int EvalLossFrequency { get; set; } = 2;
        /// <summary>
        /// Both early stopping values are ints, so a fractional delta cannot be set.
        /// </summary>
        [JsonProperty(PropertyName = "early_stopping_averaging")]
        public int EarlyStoppingAveraging { get; set; } = 100;
        [JsonProperty(PropertyName = "early_stopping_delta")]
        public int EarlyStoppingDelta { get; set; } = 50;
        /// <summary>
        /// StartingEpoch and KeypointMixPenalty have no initializer, so they stay 0 unless set.
        /// </summary>
        [JsonProperty(PropertyName = "starting_epoch")]
        public int StartingEpoch { get; set; }
        [JsonProperty(PropertyName = "keypoint_mix_penalty")]
        public float KeypointMixPenalty { get; set; }
    }
}
