/*
 * Event data with two unsigned counts: private and public server images.
 */
namespace SegmenterZoom.Events
{
    public class ImageThumbServerImagesCountEvent
    {
        public uint PrivateImages { get; set; }
        public uint PublicImages { get; set; }
    }
}
