using SegmenterZoom.Utilities;

namespace SegmenterZoom.Events
{
    public class StatusEvent
    {
        public string Message { get; set; }
        public SeverityLevel Severity { get; set; }
    }

    public static class SeverityLevelExtensions
    {
        /// <summary>
        /// The log category of a severity level.
        /// </summary>
        public static string Value(this SeverityLevel level)
        {
            // The enum member's name, so renaming a member changes the category it logs under.
            return level.ToString();
        }
    }
}
