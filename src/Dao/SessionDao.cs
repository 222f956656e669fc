/*
 * Stores client sessions in tbl_client_session and loads them back. Writes use MySQL's INSERT ...
 * ON DUPLICATE KEY UPDATE, so a session whose key already exists has its wid, mark, status,
 * activity time and ip overwritten instead of adding a row. Both directions get a connection from
 * DBCPool and swallow exceptions, returning whatever was achieved.
 */
using System;
using System.Data;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using TinyServer.DataBase;
using TinyServer.PO;
using TinyServer.Util;

namespace TinyServer.Dao
{
    static class SessionDao
    {
        public static int UpdateSession(ClientSession session)
        {
            // Wraps the single session in a one-element list so both overloads share one code
            // path.
            return UpdateSession(new List<ClientSession> { session });
        }
        public static int UpdateSession(List<ClientSession> lstSessions)
        {
            // Counts sessions whose statement ran without throwing, not rows MySQL reports as
            // changed; e.g. three sessions where the second throws yield 2.
            int row_count = 0;

            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            using (MySqlCommand cmd = new MySqlCommand("INSERT INTO tbl_client_session(uid, wid, mark, status, activity_time, ip) VALUES (@uid, @wid, @mark, @status, @activity, @ip) ON DUPLICATE KEY UPDATE wid = @wid,mark = @mark,status=@status,activity_time=@activity,ip=@ip;", conn))
            {
                try
                {
                    foreach(ClientSession session in lstSessions)
                    {
                        // Each session has its own try, so a failing session is skipped while
                        // later ones are still written.
                        try
                        {
                            cmd.Parameters.AddWithValue("@uid", session.uid);
                            cmd.Parameters.AddWithValue("@wid", session.wid);
                            cmd.Parameters.AddWithValue("@mark", session.GetMark());
                            cmd.Parameters.AddWithValue("@status", session.activeStatus);
                            cmd.Parameters.AddWithValue("@activity", session.updateTime);
                            cmd.Parameters.AddWithValue("@ip", session.ip);
                            cmd.ExecuteNonQuery();
                            row_count++;
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Clearing in finally empties the shared command's parameters after
                            // success or failure, so the next session adds its six values to an
                            // empty list.
                            cmd.Parameters.Clear();
                        }

                    }
                }
                catch
                { }
                finally
                {
                    cmd.Dispose();
                }
            }

            DBCPool.GetInstance().ReleaseConnection(conn);
            return row_count;

        }

        /// <summary>
        /// 获取所有同步到mysql的session信息
        /// </summary>
        /// <returns></returns>
        public static List<ClientSession> GetAllSessions()
        {
            List<ClientSession> lstSessions = new List<ClientSession>();

            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            DataSet ds = new DataSet();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM tbl_client_session;", conn))
                {
                    using (MySqlDataAdapter adp = new MySqlDataAdapter(cmd))
                    {
                        adp.Fill(ds);
                    }
                }
                foreach(DataRow row in ds.Tables[0].Rows)
                {
                    ClientSession session = new ClientSession();
                    // Fields are read in order; if a conversion throws, the fields set before it
                    // stay and later ones keep their defaults.
                    try
                    {
                        session.uid = DBHelper.GetString(row["uid"]);
                        session.wid = DBHelper.GetString(row["wid"]);
                        session.ip = DBHelper.GetString(row["ip"]);
                        session.activeStatus = DBHelper.GetInt(row["status"]);
                        session.updateTime = Convert.ToDateTime(row["activity_time"]);
                        session.SetMark(DBHelper.GetInt(row["mark"]));
                    }
                    catch
                    {
                    }
                    // Only sessions with a non-empty uid are kept, so a row whose uid could not be
                    // read is dropped, while a row failing later, e.g. on activity_time, is
                    // returned partly filled.
                    if (!string.IsNullOrEmpty(session.uid))
                    {
                        lstSessions.Add(session);
                    }
                }
            }
            catch
            { }

            DBCPool.GetInstance().ReleaseConnection(conn);

            return lstSessions;
        }

    }
}
