using MySql.Data.MySqlClient;
using TinyServer.Util;

namespace TinyServer.DataBase
{
    static class MySQLHelper
    {
        /// <summary>
        /// A new connection to the configured database; the caller opens and closes it.
        /// </summary>
        public static MySqlConnection GetConnection()
        {
            return new MySqlConnection(ServerProfile.MySQLConnection);
        }
    }
}
