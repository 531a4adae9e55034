using System.Windows.Input;

namespace SegmenterZoom.Utilities
{
    public static class Cursor
    {
        /// <summary>
        /// Shows the wait cursor over the whole program, or takes it away.
        /// </summary>
        public static void Wait(bool wait)
        {
            Mouse.OverrideCursor = wait ? Cursors.Wait : null;
        }
    }
}
