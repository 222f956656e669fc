/*
 * Parses strings to int or long. It returns the caller's fallback when the input is null or empty,
 * or when parsing throws, including on overflow.
 */
namespace TinyServer.Util
{
    internal static class StringHelper
    {
        public static int StringToInt(string rawString, int repValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(rawString))
                {
                    // For example, "12" gives 12, while "abc" throws inside the try and yields
                    // repValue.
                    return int.Parse(rawString);
                }
            }
            catch { }
            return repValue;
        }

        public static long StringToInt64(string rawString, long repValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(rawString))
                {
                    return long.Parse(rawString);
                }
            }
            catch { }
            return repValue;
        }
    }
}
