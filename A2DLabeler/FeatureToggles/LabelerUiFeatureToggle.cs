/*
 * Switch for the labeler UI; behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class LabelerUiFeatureToggle : SimpleFeatureToggle
    {
    }
}
