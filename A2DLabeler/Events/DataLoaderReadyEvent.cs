/*
 * Event data handing on an IDataLoader once it is ready.
 */
using SegmentationData.Interfaces;

namespace SegmenterZoom.Events
{
    public class DataLoaderReadyEvent
    {
        public IDataLoader DataLoader { get; set; }
    }
}
