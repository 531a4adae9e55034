/*
 * Event data carrying the path of the project to load.
 */
namespace SegmenterZoom.Events
{
    public class LoadProjectEvent
    {
        public string ProjectPath { get; set; }
    }
}
