/*
 * Uses the same Description-attribute lookup as ApiEnumExtensions, but for TrainApiEnum values.
 */
using System.ComponentModel;

namespace MLWS.Models
{
    public static class TrainApiEnumExtensions
    {
        public static string Endpoint(this TrainApiEnum val)
        {
            DescriptionAttribute[] attributes =
            (DescriptionAttribute[])
            val.GetType().GetField(val.ToString()).
            GetCustomAttributes(typeof(DescriptionAttribute), false);
            // A member without a Description yields an empty string instead of a route.
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
