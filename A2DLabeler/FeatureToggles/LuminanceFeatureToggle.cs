/*
 * Switch for luminance; all its behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class LuminanceFeatureToggle : SimpleFeatureToggle
    {
    }
}
