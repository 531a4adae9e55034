/*
 * Alert severities; Information is an alias for Info (2), so Warning follows as 3.
 */
namespace SegmentationData.Events
{
    public enum AlertLevel
    {
        None = 0,
        Debug,
        Info,
        Information = Info,
        Warning,
        Error,
        Critical,
        Verbose,
        Success,
        errorPopOut
    }
}
