/*
 * Event data carrying the current excluded images list as strings.
 */
using System.Collections.Generic;

namespace SegmenterZoom.Events
{
    public class ExcludedImagesListChangedEvent
    {
        public List<string> ExcludedImagesList { get; set; }
    }
}
