/*
 * Switch named IOLFeatureToggle; all behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class IOLFeatureToggle : SimpleFeatureToggle
    {
    }
}
