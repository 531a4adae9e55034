// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Logger: Write appends a dated line with the category to the file of every flat-file listener of App.config's loggingConfiguration section.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static void Write(object message, string category)
        {
            var settings = (LoggingSettings)ConfigurationManager.GetSection(LoggingSettings.SectionName);
            if (settings == null)
                return;

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{category}] {message}{Environment.NewLine}";
            lock (Sync)
            {
                // Every rolling flat-file listener gets each line, whatever the category; in
                // Enterprise Library the category's sources choose the listeners.
                foreach (var listener in settings.TraceListeners.OfType<RollingFlatFileTraceListenerData>())
                {
                    var path = Environment.ExpandEnvironmentVariables(listener.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.AppendAllText(path, line);
                }
            }
        }
    }
}
