namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The severity of a status message; its number is the level of the web service's message callback.
    /// </summary>
    public enum SeverityLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
