/*
 * Adds up IM counts per user and per date in a SQLite file, imstat.db, under static\data in
 * ServerProfile.TSData. The folder and the imcount table are created when needed. For each
 * incoming IMCount it looks up the row for that uid and date. It adds to that row's count if the
 * row exists and inserts a new row if not, so repeated reports for the same date are summed.
 */
namespace TinyServer.TCPServer.RequestHandler.Reportform
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using TinyServer.TCPServer.RequestHandler.Reportform.PO;
    using TinyServer.Util;

    internal static class ReportformDao
    {
        /// <summary>
        /// Errors are logged, not thrown. A failure inside the inner try logs the SQL being run and
        /// skips the remaining items. Rows written before the failure stay written, because no
        /// transaction wraps the loop.
        /// </summary>
        public static void UpdateIMCount(string uid, List<IMCount> lstImCounts)
        {
            string strTempPath = string.Format(@"{0}\static\data", ServerProfile.TSData);
            if (!Directory.Exists(strTempPath))
            {
                // Directory creation sits outside the try, so an exception here reaches the
                // caller.
                Directory.CreateDirectory(strTempPath);
            }
            try
            {
                string strSQL = "";
                SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source ={0}\\imstat.db", strTempPath));
                conn.Open();
                try
                {
                    // The table has no key or unique constraint; only the select-then-update logic
                    // below keeps one row per uid and date.
                    strSQL = "CREATE TABLE IF NOT EXISTS imcount(uid varchar(40), date datetime, count integer);";
                    SQLiteCommand cmd = new SQLiteCommand(strSQL, conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    foreach (IMCount imcount in lstImCounts)
                    {
                        strSQL = "select * from imcount where uid = @uid and date = @date";
                        SQLiteCommand cmd_search = new SQLiteCommand(strSQL, conn);
                        cmd_search.Parameters.AddWithValue("@uid", uid);
                        cmd_search.Parameters.AddWithValue("@date", imcount.date);
                        SQLiteDataReader reader = cmd_search.ExecuteReader();
                        if ((reader != null) && reader.Read())
                        {
                            // For example, a stored count of 5 plus an incoming count of 3 updates
                            // the row to 8.
                            int count = Convert.ToInt32(reader["count"]) + imcount.count;
                            strSQL = "update imcount set count=@count where uid = @uid and date = @date;";
                            SQLiteCommand cmd_update = new SQLiteCommand(strSQL, conn);
                            cmd_update.Parameters.AddWithValue("@count", count);
                            cmd_update.Parameters.AddWithValue("@uid", uid);
                            cmd_update.Parameters.AddWithValue("@date", imcount.date);
                            cmd_update.ExecuteNonQuery();
                            cmd_update.Dispose();
                            reader.Dispose();
                        }
                        else
                        {
                            reader.Dispose();
                            strSQL = "insert into imcount values (@uid, @date, @count);";
                            SQLiteCommand cmd_insert = new SQLiteCommand(strSQL, conn);
                            cmd_insert.Parameters.AddWithValue("@uid", uid);
                            cmd_insert.Parameters.AddWithValue("@date", imcount.date);
                            cmd_insert.Parameters.AddWithValue("@count", imcount.count);
                            cmd_insert.ExecuteNonQuery();
                            cmd_insert.Dispose();
                        }
                        cmd_search.Dispose();
                    }
                }
                catch (Exception err)
                {
                    Logger.Log(LOG_LEVEL.ERROR, "UpdateIMCount!" + err.Message + err.StackTrace + strSQL);
                }
                // These steps run after the inner catch, so they happen even when a statement
                // failed. ClearPool drops pooled connections for this connection string, and
                // GC.Collect forces a full collection on every call.
                conn.Close();
                SQLiteConnection.ClearPool(conn);
                GC.Collect();
            }
            catch (Exception ex)
            {
                Logger.Log(LOG_LEVEL.ERROR, "UpdateIMCount!" + ex.Message);
            }
        }
    }
}
