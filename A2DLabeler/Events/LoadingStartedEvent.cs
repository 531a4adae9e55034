/*
 * Event data for a loading indicator: a message, the spinner's visibility, and a progress value
 * whose bar stays hidden unless made visible.
 */
using System.Windows;

namespace SegmenterZoom.Events
{
    public class LoadingStartedEvent
    {
        public string LoadingMessage { get; set; }
        public Visibility LoadingSpinnerVisibility { get; set; }
        /// <summary>Hidden unless the sender gives a progress.</summary>
        public Visibility LoadingProgressVisibility { get; set; } = Visibility.Hidden;
        public double LoadingProgress { get; set; }
    }
}
