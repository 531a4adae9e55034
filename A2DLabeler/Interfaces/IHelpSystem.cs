namespace SegmenterZoom.Interfaces
{
    /// <summary>
    /// Start is called first with the help files; LoadTopic and Close follow.
    /// </summary>
    public interface IHelpSystem
    {
        /// <summary>
        /// Makes the help files at the location (relative to the program's folder, or absolute) the help's source.
        /// </summary>
        void Start(string location, string defaultTopic);

        /// <summary>
        /// Shows a topic of the help; an empty topic shows the default topic.
        /// </summary>
        void LoadTopic(string topic);

        void Close();
    }
}
