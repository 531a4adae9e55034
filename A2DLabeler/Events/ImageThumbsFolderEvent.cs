/*
 * Event data: a folder, a file search pattern and a cache flag.
 */
namespace SegmenterZoom.Events
{
    public class ImageThumbsFolderEvent
    {
        public string FolderPath { get; set; }
        public string SearchPattern { get; set; }
        public bool KeepCache { get; set; }
    }
}
