using System;

namespace TinyServer.Util
{
    static class DBHelper
    {
        public static string GetString(object value)
        {
            // NULL reads as an empty string.
            return value == DBNull.Value ? "" : value.ToString();
        }

        public static int GetInt(object value)
        {
            // NULL reads as 0.
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }
    }
}
