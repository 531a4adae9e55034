/*
 * Switch for device selection; all behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class SelectDeviceToggle : SimpleFeatureToggle
    {
    }
}
