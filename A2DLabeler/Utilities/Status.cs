using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// Writes messages to the status view, which also writes them to the log.
    /// </summary>
    public static class Status
    {
        public static void Write(string message, SeverityLevel level)
        {
            Messenger.Default.Send(new StatusEvent { Message = message, Severity = level });
        }

        /// <summary>
        /// The message callback of the web service: its level is that of <see cref="SeverityLevel"/>.
        /// </summary>
        public static void WriteSimple(string message, int level)
        {
            Write(message, (SeverityLevel)level);
        }
    }
}
