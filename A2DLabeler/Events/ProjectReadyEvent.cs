/*
 * Event data: a ready project's path and its selected series.
 */
namespace SegmenterZoom.Events
{
    public class ProjectReadyEvent
    {
        public string ProjectPath { get; set; }
        public string SelectedSeries { get; set; }
    }
}
