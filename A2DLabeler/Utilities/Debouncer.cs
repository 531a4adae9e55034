using System;
using System.Windows.Threading;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// Runs an action once calls have paused for the given time: each call restarts the wait.
    /// </summary>
    public class Debouncer
    {
        private DispatcherTimer timer;

        public void Debounce(int interval, Action<object> action, object param = null)
        {
            timer?.Stop();
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                ((DispatcherTimer)sender).Stop();
                action.Invoke(param);
            }, Dispatcher.CurrentDispatcher);
        }
    }
}
