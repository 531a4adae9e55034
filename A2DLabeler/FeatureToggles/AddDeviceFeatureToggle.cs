/*
 * Switch for adding devices; all behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class AddDeviceFeatureToggle : SimpleFeatureToggle
    {
    }
}
