namespace SegmenterZoom.Models
{
    /// <summary>
    /// Tells whether a popup is open.
    /// </summary>
    public class MessageBool
    {
        public enum MsgType
        {
            DeviceListPopup,
            MiscConfigPopup
        }

        public MsgType Type { get; set; }

        /// <summary>
        /// True while the popup named by Type is open.
        /// </summary>
        public bool Active { get; set; }
    }
}
