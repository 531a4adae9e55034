using System.Windows;

namespace SegmenterZoom.Events
{
    public class LoadingStartedEvent
    {
        public string LoadingMessage { get; set; }
        public Visibility LoadingSpinnerVisibility { get; set; }
        public Visibility LoadingProgressVisibility { get; set; }
        public double LoadingProgress { get; set; }
    }
}
