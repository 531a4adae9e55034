/*
 * Switch for training; all its behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class TrainingFeatureToggle : SimpleFeatureToggle
    {
    }
}
