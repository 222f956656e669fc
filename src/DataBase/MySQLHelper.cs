using MySql.Data.MySqlClient;
using System.Data;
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

        /// <summary>
        /// The rows of sql, read on a pooled connection; a failed query gives a set with no table.
        /// </summary>
        public static DataSet Query(string sql, params MySqlParameter[] parameters)
        {
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            DataSet set = new DataSet();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(parameters);
                    using (MySqlDataAdapter dAdapter = new MySqlDataAdapter(cmd))
                    {
                        dAdapter.Fill(set);
                    }
                }
            }
            catch
            {
            }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return set;
        }
    }
}
