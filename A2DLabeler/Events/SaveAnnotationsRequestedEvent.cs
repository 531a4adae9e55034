/*
 * Event data holding one flag about a save-annotations request.
 */
namespace SegmenterZoom.Events
{
    public class SaveAnnotationsRequestedEvent
    {
        public bool SaveAnnotationsRequested { get; set; }
    }
}
