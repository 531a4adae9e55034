/*
 * Event data naming a training project and its population as text.
 */
namespace SegmenterZoom.Events
{
    public class TrainingProjectEvent
    {
        public string ProjectName { get; set; }
        public string ProjectPopulation { get; set; }
    }
}
