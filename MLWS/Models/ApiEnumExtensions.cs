/*
 * Maps an ApiEnum value to its route string by using reflection to find the field with the value's
 * name and reading its Description attribute.
 */
using System.ComponentModel;

namespace MLWS.Models
{
    public static class ApiEnumExtensions
    {
        public static string Endpoint(this ApiEnum val)
        {
            DescriptionAttribute[] attributes =
            (DescriptionAttribute[])
            val.GetType().GetField(val.ToString()).
            GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Returns an empty string when the member has no Description. For example, Logs
            // returns "api/v1/logs".
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
