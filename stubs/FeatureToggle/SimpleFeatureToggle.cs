// Stand-in for FeatureToggle.SimpleFeatureToggle: a toggle enabled by the appSettings key "FeatureToggle.<toggle class name>" set to true; a missing or other value reads as disabled.
using System.Configuration;

namespace FeatureToggle
{
    public abstract class SimpleFeatureToggle
    {
        public virtual bool FeatureEnabled
        {
            get
            {
                bool.TryParse(ConfigurationManager.AppSettings["FeatureToggle." + GetType().Name], out bool enabled);
                return enabled;
            }
        }
    }
}
