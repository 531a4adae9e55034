/*
 * Switch for the notification area; behaviour comes from SimpleFeatureToggle.
 */
using FeatureToggle;

namespace SegmenterZoom.FeatureToggles
{
    public class NotificationAreaFeatureToggle : SimpleFeatureToggle
    {
    }
}
