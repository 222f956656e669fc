using MySql.Data.MySqlClient;

namespace TinyServer.DataBase
{
    /// <summary>
    /// Hands out open connections. MySql.Data keeps them pooled, so releasing one closes it back
    /// into that pool.
    /// </summary>
    class DBCPool
    {
        static readonly DBCPool instance = new DBCPool();

        public static DBCPool GetInstance()
        {
            return instance;
        }

        public MySqlConnection GetConnection()
        {
            MySqlConnection conn = MySQLHelper.GetConnection();
            conn.Open();
            return conn;
        }

        public void ReleaseConnection(MySqlConnection conn)
        {
            conn.Close();
        }
    }
}
