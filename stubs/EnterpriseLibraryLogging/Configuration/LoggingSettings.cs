// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings: the loggingConfiguration section of App.config and its listeners.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LoggingSettings : ConfigurationSection
    {
        public const string SectionName = "loggingConfiguration";

        [ConfigurationProperty("listeners")]
        public TraceListenerDataCollection TraceListeners => (TraceListenerDataCollection)base["listeners"];
    }
}
