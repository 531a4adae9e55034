/*
 * Event data carrying the path of the project being opened.
 */
namespace SegmenterZoom.Events
{
    public class ProjectOpenEvent
    {
        public string ProjectPath { get; set; }
    }
}
