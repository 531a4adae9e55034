/*
 * Event data carrying the path of a newly created project.
 */
namespace SegmenterZoom.Events
{
    public class ProjectCreatedEvent
    {
        public string ProjectPath { get; set; }
    }
}
