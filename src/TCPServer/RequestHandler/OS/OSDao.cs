namespace TinyServer.TCPServer.RequestHandler.OS
{
    using MySql.Data.MySqlClient;
    using System.Collections.Generic;
    using System.Data;
    using TinyServer.DataBase;
    using TinyServer.TCPServer.RequestHandler.OS.PO;

    internal static class OSDao
    {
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

        public static DataSet GetRegUSBInfo(string id)
        {
            return MySQLHelper.Query("SELECT * FROM tbl_regudisk WHERE id=@id;", new MySqlParameter("@id", id));
        }

        /// <summary>
        /// true when every event was stored.
        /// </summary>
        public static bool SavePowerEvents(List<PowerEvent> powerEvents)
        {
            int saved = 0;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            foreach (PowerEvent powerEvent in powerEvents)
            {
                using (MySqlCommand cmd = new MySqlCommand("INSERT INTO tbl_system_powerlog(uid, id, time, additional) VALUES (@uid, @id, @time, @additional);", conn))
                {
                    try
                    {
                        cmd.Parameters.AddWithValue("@uid", powerEvent.uid);
                        cmd.Parameters.AddWithValue("@id", powerEvent.id);
                        cmd.Parameters.AddWithValue("@time", powerEvent.time);
                        cmd.Parameters.AddWithValue("@additional", powerEvent.additional);
                        saved += cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
            }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return saved == powerEvents.Count;
        }

        /// <summary>
        /// true when every log was stored.
        /// </summary>
        public static bool SaveAPPLogs(List<APPLog> logs)
        {
            int saved = 0;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            foreach (APPLog log in logs)
            {
                using (MySqlCommand cmd = new MySqlCommand("INSERT INTO tbl_app_log(uid, sha256, file, time, pid, start_time, exit_time) VALUES (@uid, @sha256, @file, @time, @pid, @start_time, @exit_time);", conn))
                {
                    try
                    {
                        cmd.Parameters.AddWithValue("@uid", log.uid);
                        cmd.Parameters.AddWithValue("@sha256", log.sha256);
                        cmd.Parameters.AddWithValue("@file", log.file);
                        cmd.Parameters.AddWithValue("@time", log.time);
                        cmd.Parameters.AddWithValue("@pid", log.pid);
                        cmd.Parameters.AddWithValue("@start_time", log.start_time);
                        cmd.Parameters.AddWithValue("@exit_time", log.exit_time);
                        saved += cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
            }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return saved == logs.Count;
        }
    }
}
