/*
 * Reads the web ban list rows for one uid from the MySQL table tbl_webbanlist. It borrows a
 * connection from the shared DBCPool and hands it back once the query is done.
 */
namespace TinyServer.TCPServer.RequestHandler.Net
{
    using MySql.Data.MySqlClient;
    using System;
    using System.Data;
    using TinyServer.DataBase;
    using TinyServer.Util;

    internal static class NetDao
    {
        /// <summary>
        /// Errors are only logged, so a failed query still returns a DataSet, which may then hold
        /// no tables. The connection is released after the catch, whether or not the query failed.
        /// </summary>
        public static DataSet GetWebBanList(string uid)
        {
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            DataSet set = new DataSet();
            string sql = "SELECT * FROM tbl_webbanlist WHERE uid=@uid;";
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    using (MySqlDataAdapter dAdapter = new MySqlDataAdapter(cmd))
                    {
                        dAdapter.Fill(set);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "GetWebBanList", e.Message);
            }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return set;
        }
    }
}
