/*
 * Event type with no data; receiving it is the whole message.
 */
namespace SegmenterZoom.Events
{
    public class RasterizationEvent
    {
    }
}
