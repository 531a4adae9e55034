/*
 * Event data wrapping one ProgressItem from the MLWS models namespace.
 */
using MLWS.Models;

namespace SegmenterZoom.Events
{
    public class ProgressEvent
    {
        public ProgressItem Progress { get; set; }
    }
}
