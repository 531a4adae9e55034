namespace SegmentationData.Events
{
    public class ImageListEvent
    {
        public int ImageCount { get; set; }
    }
}
