/*
 * Switch for the EULA; all behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class EulaFeatureToggle : SimpleFeatureToggle
    {
    }
}
