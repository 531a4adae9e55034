/*
 * Event data carrying the new server name as a string.
 */
namespace SegmenterZoom.Events
{
    public class ServerNameChangedEvent
    {
        public string Name { get; set; }
    }
}
