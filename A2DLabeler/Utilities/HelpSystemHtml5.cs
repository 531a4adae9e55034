using System;
using System.Diagnostics;
using System.IO;
using SegmenterZoom.Interfaces;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// A help of HTML5 pages, shown in the default browser: a topic is a page of the help folder, the start page is index.htm.
    /// </summary>
    public class HelpSystemHtml5 : IHelpSystem
    {
        private const string StartPage = "index.htm";
        private string helpFolder;
        private string defaultTopic;
        private Process browser;

        public void Start(string location, string defaultTopic)
        {
            helpFolder = Path.Combine(ProductInfo.GetProductLocation(), location ?? string.Empty);
            this.defaultTopic = defaultTopic;
        }

        public void LoadTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic))
            {
                topic = string.IsNullOrEmpty(defaultTopic) ? StartPage : defaultTopic;
            }

            if (string.IsNullOrEmpty(Path.GetExtension(topic)))
            {
                topic += ".htm";
            }

            string page = Path.GetFullPath(Path.Combine(helpFolder, topic));
            if (!File.Exists(page))
            {
                throw new FileNotFoundException("The help page " + page + " is not installed.", page);
            }

            browser = Process.Start(new ProcessStartInfo(new Uri(page).AbsoluteUri) { UseShellExecute = true });
        }

        public void Close()
        {
            if (browser != null && !browser.HasExited)
            {
                browser.CloseMainWindow();
            }

            browser = null;
        }
    }
}
