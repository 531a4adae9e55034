/*
 * Switch for misc settings; all behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class MiscSettingsFeatureToggle : SimpleFeatureToggle
    {
    }
}
