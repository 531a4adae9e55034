/*
 * One training progress entry from the progress key: epoch number, fractional progress, and
 * training and validation losses.
 */
using Newtonsoft.Json;

namespace MLWS.Models
{
    public class ProgressItem
    {
        [JsonProperty(PropertyName = "epoch")]
        public int Epoch { get; set; }
        [JsonProperty(PropertyName = "fractional_progress")]
        public float FractionalProgress { get; set; }
        [JsonProperty(PropertyName = "train_loss")]
        public float TrainLoss { get; set; }
        [JsonProperty(PropertyName = "valid_loss")]
        public float ValidationLoss { get; set; }
    }
}
