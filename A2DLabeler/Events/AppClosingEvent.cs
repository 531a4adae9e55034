/*
 * Event type with no data; its type alone is the signal.
 */
namespace SegmenterZoom.Events
{
    public class AppClosingEvent
    {
    }
}
