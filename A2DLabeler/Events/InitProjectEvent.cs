/*
 * Event data giving a project's path and name for initialisation.
 */
namespace SegmenterZoom.Events
{
    public class InitProjectEvent
    {
        public string ProjectPath { get; set; }
        public string Name { get; set; }
    }
}
