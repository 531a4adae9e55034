/*
 * Event data bounding a thumbnail range by minimum and maximum index.
 */
namespace SegmenterZoom.Events
{
    public class ThumbnailLoadEvent
    {
        public int MinIndex { get; set; }
        public int MaxIndex { get; set; }
    }
}
