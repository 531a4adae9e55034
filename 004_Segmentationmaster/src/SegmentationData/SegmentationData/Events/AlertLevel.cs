namespace SegmentationData.Events
{
    public enum AlertLevel
    {
        None = 0,
        Debug,
        Information,
        Warning,
        Error,
        Critical,
        Verbose,
        Success,
        errorPopOut
    }
}
