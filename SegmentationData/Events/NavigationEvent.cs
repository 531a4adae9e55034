namespace SegmentationData.Events
{
    public class NavigationEvent
    {
        public int ImageIndex { get; set; }
        public int OldImageIndex { get; set; }
    }
}
