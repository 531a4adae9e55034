namespace SegmenterZoom.Models
{
    /// <summary>
    /// The configuration stored in an images folder.
    /// </summary>
    public class ConfigMemento
    {
        /// <summary>
        /// The device name kept with the images folder.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
