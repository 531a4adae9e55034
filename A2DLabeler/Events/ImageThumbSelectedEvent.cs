/*
 * Event data for a chosen thumbnail: its file name and index.
 */
namespace SegmenterZoom.Events
{
    public class ImageThumbSelectedEvent
    {
        public string FileName { get; set; }
        public int Index { get; set; }
    }
}
