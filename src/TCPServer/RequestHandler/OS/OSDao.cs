namespace TinyServer.TCPServer.RequestHandler.OS
{
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using TinyServer.DataBase;
    using TinyServer.TCPServer.RequestHandler.OS.PO;

    internal static class OSDao
    {
        /// <summary>
        /// Each query is bound by parameter and returns the raw DataSet for the caller to read.
        /// </summary>
        public static DataSet GetAppBanList(string uid)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_appban WHERE uid=@uid;", new MySqlParameter("@uid", uid));
        }

        public static DataSet GetGPolicyInfo(string uid)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_gpolicy WHERE uid=@uid;", new MySqlParameter("@uid", uid));
        }

        public static DataSet GetDevConInfo(string uid)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_devcon WHERE uid=@uid;", new MySqlParameter("@uid", uid));
        }

        public static DataSet GetROUDInfo(string uid)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_roudisk WHERE uid=@uid;", new MySqlParameter("@uid", uid));
        }

        /// <summary>
        /// Matched on the id column, not on uid.
        /// </summary>
        public static DataSet GetRegUSBInfo(string id)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_regudisk WHERE id=@id;", new MySqlParameter("@id", id));
        }

        public static bool SavePowerEvents(List<PowerEvent> powerEvents)
        {
            // One row per power event; the lambda maps each event to its four parameters.
            return Insert("INSERT INTO tbl_system_powerlog(uid, id, time, additional) VALUES (@uid, @id, @time, @additional);", powerEvents, e => new[]
            {
                new MySqlParameter("@uid", e.uid), new MySqlParameter("@id", e.id), new MySqlParameter("@time", e.time), new MySqlParameter("@additional", e.additional)
            });
        }

        public static bool SaveAPPLogs(List<APPLog> logs)
        {
            // One row per application log entry, with seven parameters each.
            return Insert("INSERT INTO tbl_app_log(uid, sha256, file, time, pid, start_time, exit_time) VALUES (@uid, @sha256, @file, @time, @pid, @start_time, @exit_time);", logs, l => new[]
            {
                new MySqlParameter("@uid", l.uid), new MySqlParameter("@sha256", l.sha256), new MySqlParameter("@file", l.file), new MySqlParameter("@time", l.time),
                new MySqlParameter("@pid", l.pid), new MySqlParameter("@start_time", l.start_time), new MySqlParameter("@exit_time", l.exit_time)
            });
        }

        /// <summary>
        /// Inserts a row for each item; true when every row was stored.
        /// </summary>
        private static bool Insert<T>(string sql, List<T> items, Func<T, MySqlParameter[]> parameters)
        {
            // Counts affected rows, so each stored insert adds 1.
            int saved = 0;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            // All inserts share one pooled connection, returned once after the loop.
            foreach (T item in items)
            {
                // A new command per item, so the parameters of one item never carry over to the
                // next.
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // A failing row is skipped and the remaining rows are still tried.
                    try
                    {
                        cmd.Parameters.AddRange(parameters(item));
                        saved += cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
            }
            DBCPool.GetInstance().ReleaseConnection(conn);
            // False when any row failed: 3 of 4 stored gives false. An empty list gives true.
            return saved == items.Count;
        }
    }
}
