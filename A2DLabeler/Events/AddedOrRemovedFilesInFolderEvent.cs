/*
 * Event data: Added tells whether folder files were added or removed.
 */
namespace SegmenterZoom.Events
{
    public class AddedOrRemovedFilesInFolderEvent
    {
        public bool Added { get; set; }
    }
}
