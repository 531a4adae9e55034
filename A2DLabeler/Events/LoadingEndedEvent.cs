/*
 * Event data marking the end of loading, with a message text.
 */
namespace SegmenterZoom.Events
{
    public class LoadingEndedEvent
    {
        public string Message { get; set; }
    }
}
