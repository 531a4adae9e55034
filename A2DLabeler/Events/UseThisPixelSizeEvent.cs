/*
 * Event data carrying a pixel size, as a float, to apply.
 */
namespace SegmenterZoom.Events
{
    public class UseThisPixelSizeEvent
    {
        public float PixelSize { get; set; }
    }
}
