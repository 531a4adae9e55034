namespace SegmenterZoom.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The last characters of a string, at most the given number.
        /// </summary>
        public static string GetLast(this string text, int length)
        {
            // A length of zero gives an empty string; a negative length throws
            // ArgumentOutOfRangeException.
            return length >= text.Length ? text : text.Substring(text.Length - length);
        }
    }
}
