/*
 * Event data reporting whether a finished training run succeeded or not.
 */
namespace SegmenterZoom.Events
{
    public class TrainingCompletedEvent
    {
        public bool IsSuccessful { get; set; }
    }
}
