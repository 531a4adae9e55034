/*
 * Event data with one flag: show or hide the image thumbnails.
 */
namespace SegmenterZoom.Events
{
    public class ShowImageThumbsEvent
    {
        public bool Show { get; set; }
    }
}
