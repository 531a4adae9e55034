/*
 * Event data carrying one help topic name, passed as plain text.
 */
namespace SegmenterZoom.Events
{
    public class HelpEvent
    {
        public string Topic { get; set; }
    }
}
