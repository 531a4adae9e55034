namespace SegmentationData.Events
{
    public enum AlertLevel
    {
        None = 0,
        Debug,
        Info,
        Warning,
        Error
    }
}
