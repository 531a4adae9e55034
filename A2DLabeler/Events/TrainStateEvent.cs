/*
 * Event data with one flag telling whether training is running.
 */
namespace SegmenterZoom.Events
{
    public class TrainStateEvent
    {
        public bool IsTraining { get; set; }
    }
}
