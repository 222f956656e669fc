/*
 * Reads and writes terminal PC rows in the MySQL table tbl_computer, and purges everything stored
 * for one terminal uid. Each method that touches the database borrows a connection from the
 * DBCPool singleton, runs parameterized commands, and returns the connection after its try/catch,
 * so database failures come back as an empty list, null or false instead of exceptions.
 * SetUserName and InsertComputer first call GetTerminal to choose between INSERT and UPDATE.
 * Removal is split in two: DeleteTerminal drops the tbl_computer row, while DeleteNISComputerData,
 * run per uid by the thread entry, clears the uid from many record tables through DeleteRecords
 * and then removes its files under ServerProfile.TSData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;
using TinyServer.PO;
using TinyServer.Util;
using System.IO;


namespace TinyServer.Dao
{
    internal static class TerminalDao
    {
        /// <summary>
        /// 获取所有的终端PC信息
        /// </summary>
        public static List<Terminal> GetAllTerminals()
        {
            // Holds the result; on a failed query it stays empty or keeps whatever rows were added
            // before the failure.
            List<Terminal> terminals = new List<Terminal>();
            // The borrowed connection is returned below on every path, because the outer catch
            // swallows all exceptions.
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                DataSet dataSet = new DataSet();
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM tbl_computer;", DBConn))
                {
                    using (MySqlDataAdapter myAdapter = new MySqlDataAdapter(cmd))
                    {
                        myAdapter.Fill(dataSet);
                    }
                }
                // Fill puts every row of the SELECT into the first table of the DataSet.
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    Terminal terminal = new Terminal();
                    // A row whose column read throws partway is not dropped: it keeps the fields
                    // read so far and is still added if uid was read.
                    try
                    {
                        // uid uses ToString rather than DBHelper; a DBNull uid becomes an empty
                        // string, so that row is skipped by the check below.
                        terminal.uid = row["uid"].ToString();
                        terminal.ip = DBHelper.GetString(row["ip"]);
                        terminal.cpu = DBHelper.GetString(row["cpu_model"]);
                        terminal.osName = DBHelper.GetString(row["os_name"]);
                        terminal.userName = DBHelper.GetString(row["user_name"]);
                        terminal.dept = DBHelper.GetString(row["dept"]);
                        terminal.memory = DBHelper.GetString(row["memory_size"]);
                        terminal.pcName = DBHelper.GetString(row["pc_name"]);
                        terminal.version = DBHelper.GetString(row["version"]);
                        // mark is read through DBHelper.GetInt here, whereas GetTerminal uses
                        // Convert.ToInt32.
                        terminal.pcMark = DBHelper.GetInt(row["mark"]);
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(terminal.uid))
                    {
                        terminals.Add(terminal);
                    }
                }
            }
            catch
            {
            }
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return terminals;
        }
        private static void DeleteRecords(MySqlConnection DBConn, string sql, string uid)
        {
            using (var cmd = new MySqlCommand(sql, DBConn))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                catch (Exception e)
                {
                    // Parameters are cleared on the error path as well as the success path.
                    cmd.Parameters.Clear();
                    Logger.Log(LOG_LEVEL.ERROR, "DeletePCDB-2", e.Message);
                }
            }
        }
        /// <summary>
        /// Thread entry taking an object, matching ParameterizedThreadStart; it expects a
        /// List&lt;string&gt; of uids. Each uid runs in its own try, so an exception for one uid is
        /// logged under "DeletePCDB-3" and the loop moves on to the next.
        /// </summary>
        public static void DeleteNISComputerDataThread(object para)
        {
            List<string> list = para as List<string>;
            foreach (var uid in list)
            {
                try
                {
                    DeleteNISComputerData(uid);
                }
                catch (Exception e)
                {
                    Logger.Log(LOG_LEVEL.ERROR, "DeletePCDB-3", e.Message);
                }
            }
        }
        /// <summary>
        /// Works in two phases: database rows first, on one pooled connection, then files on disk.
        /// The connection is returned between the two phases.
        /// </summary>
        public static void DeleteNISComputerData(string uid)
        {
            var DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            #region 删除数据库
            try
            {
                // Each DELETE runs on its own with no transaction, so rows already deleted stay
                // deleted if a later statement fails.
                string sql = "DELETE FROM tbl_webrecord WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_fileoper WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_capturerecord WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_imrecord WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_leaktrack WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_mail WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_print WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_screcord WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_alert WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_clipboard WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_app_log WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_system_powerlog WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_usblog WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);

                sql = "DELETE FROM tbl_record_im WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_record_imsession WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);

                sql = "DELETE FROM tbl_gpolicy WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_roudisk WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);

                sql = "DELETE FROM tbl_policy WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);

                sql = "DELETE FROM tbl_webbanlist WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_appban WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_devcon WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_roudisk WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_des_deapp WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);

                sql = "DELETE FROM tbl_stat_basic WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_stat_software WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
                sql = "DELETE FROM tbl_stat_traffic WHERE uid = @uid;";
                DeleteRecords(DBConn, sql, uid);
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "DeletePCDB-1", e.Message);
            }
            // The connection is returned before any file work, so an exception from the file steps
            // below does not keep it borrowed.
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            #endregion
            #region 删除目录
            // Paths are joined with backslashes under TSData; for uid "abc" this gives
            // "{TSData}\static\data\im\abc.db". The IM data is a single file, while the other four
            // locations are per-uid directories.
            var tmp = string.Format("{0}\\static\\data\\im\\{1}.db", ServerProfile.TSData, uid);
            // File and directory errors are not caught here; the thread logs them and goes on with
            // the next uid.
            if (File.Exists(tmp))
            {
                File.Delete(tmp);
            }
            tmp = string.Format("{0}\\static\\data\\capture\\{1}", ServerProfile.TSData, uid);
            if (Directory.Exists(tmp))
            {
                // The true flag deletes the directory together with all of its files and
                // subdirectories.
                Directory.Delete(tmp, true);
            }
            tmp = string.Format("{0}\\static\\data\\leakbackup\\{1}", ServerProfile.TSData, uid);
            if (Directory.Exists(tmp))
            {
                Directory.Delete(tmp, true);
            }
            tmp = string.Format("{0}\\static\\data\\workstat\\{1}", ServerProfile.TSData, uid);
            if (Directory.Exists(tmp))
            {
                Directory.Delete(tmp, true);
            }
            tmp = string.Format("{0}\\static\\data\\mails\\{1}", ServerProfile.TSData, uid);
            if (Directory.Exists(tmp))
            {
                Directory.Delete(tmp, true);
            }
            #endregion
        }

        /// <summary>
        /// 删除终端PC
        /// </summary>
        public static bool DeleteTerminal(string uid)
        {
            bool rst = false;
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand("DELETE FROM tbl_computer WHERE uid = @uid;", DBConn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    // The affected-row count is ignored, so the method returns true even when no
                    // row had this uid.
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                rst = true;
            }
            catch (Exception e)
            {
                // Only failures are logged; the caller sees false.
                Logger.Log(LOG_LEVEL.ERROR, "DeleteComputer", e.Message);
            }
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return rst;
        }

        /// <summary>
        /// 查询单个终端PC
        /// </summary>
        public static Terminal GetTerminal(string uid)
        {
            // Returns null when the query finds no row for the uid or fails.
            Terminal terminal = new Terminal();
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                int exist;
                DataSet dataSet = new DataSet();
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM tbl_computer WHERE uid=@uid;", DBConn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    using (MySqlDataAdapter myAdapter = new MySqlDataAdapter(cmd))
                    {
                        // Fill returns the number of rows it added, and that count drives the
                        // null-or-populated choice below.
                        exist = myAdapter.Fill(dataSet);
                    }
                }
                if (exist == 0)
                {
                    terminal = null;
                }
                else
                {

                    // Only the first matching row is read; any further rows with the same uid are
                    // ignored.
                    DataRow row = dataSet.Tables[0].Rows[0];
                    terminal.uid = row["uid"].ToString();
                    terminal.ip = DBHelper.GetString(row["ip"]);
                    terminal.dept = DBHelper.GetString(row["dept"]);
                    // Unlike the list query, mark goes through Convert here, so a NULL mark throws
                    // and null is returned.
                    terminal.pcMark = Convert.ToInt32(row["mark"]);

                    terminal.cpu = DBHelper.GetString(row["cpu_model"]);
                    terminal.osName = DBHelper.GetString(row["os_name"]);
                    terminal.userName = DBHelper.GetString(row["user_name"]);
                    terminal.memory = DBHelper.GetString(row["memory_size"]);
                    terminal.pcName = DBHelper.GetString(row["pc_name"]);
                    terminal.version = DBHelper.GetString(row["version"]);
                }
            }
            catch
            {
                // Any exception turns into null. SetUserName and InsertComputer read null as "no
                // such terminal" and take their INSERT path.
                terminal = null;
            }
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return terminal;
        }

        /// <summary>
        /// 更新机器状态
        /// </summary>
        public static bool UpdateMark(string uid, int mark)
        {
            bool rst = false;
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                // Only existing rows are changed. A uid with no row still returns true, because
                // the row count is not checked; errors are swallowed without logging.
                using (MySqlCommand cmd = new MySqlCommand("UPDATE tbl_computer SET mark = @mark WHERE uid=@uid", DBConn))
                {
                    cmd.Parameters.AddWithValue("@mark", mark);
                    cmd.Parameters.AddWithValue("@uid", uid);

                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    rst = true;
                }
            }
            catch
            {
            }
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return rst;
        }

        /// <summary>
        /// 设置登陆用户名
        /// </summary>
        public static bool SetUserName(string uid, string name)
        {
            bool rst = false;
            string sql = "";
            // The lookup runs on its own pooled connection, which is returned before this method
            // borrows the one used for the write.
            if (TerminalDao.GetTerminal(uid) == null)
            {
                // A new row gets only uid and user_name; all other columns take the table's
                // defaults.
                sql = "INSERT INTO tbl_computer (uid, user_name) VALUES  (@uid, @user_name);";
            }
            else
            {
                sql = "UPDATE tbl_computer SET user_name=@user_name WHERE uid=@uid";
            }
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, DBConn))
                {
                    // Both parameters are bound whichever statement was chosen, since both
                    // statements use them.
                    cmd.Parameters.AddWithValue("@user_name", name);
                    cmd.Parameters.AddWithValue("@uid", uid);

                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    rst = true;
                }
            }
            catch
            {

            }
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return rst;
        }

        /// <summary>
        /// 插入或更新PC
        /// </summary>
        public static bool InsertComputer(Terminal pc, string uid)
        {
            bool rst = false;
            string sql = "";

            // An existing row is updated; otherwise, including when the lookup fails, a full row
            // is inserted.
            if (TerminalDao.GetTerminal(uid) == null)
            {
                // Called only for a new terminal and before any binding; it receives pc by ref, so
                // fields it sets, such as pcMark, are what the INSERT stores.
                Service.AuthService.GetInstance().CheckAndSetAuth(ref pc);
                sql = "INSERT INTO tbl_computer (cpu_model, memory_size, os_name, pc_name, version, ip, mark, uid, dept, user_name) VALUES (@cpu_model, @memory_size, @os_name, @pc_name, @version, @ip, @mark, @uid, @dept, @user_name);";
            }
            else
            {
                // The UPDATE leaves mark, dept and user_name unchanged; the parameters bound for
                // them below are not used by this statement.
                sql = "UPDATE tbl_computer SET cpu_model=@cpu_model,memory_size=@memory_size,os_name=@os_name,pc_name=@pc_name,version=@version,ip=@ip WHERE uid=@uid";
            }
            MySqlConnection DBConn = DataBase.DBCPool.GetInstance().GetConnection();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, DBConn))
                {
                    cmd.Parameters.AddWithValue("@cpu_model", pc.cpu);
                    cmd.Parameters.AddWithValue("@memory_size", pc.memory);
                    cmd.Parameters.AddWithValue("@os_name", pc.osName);
                    cmd.Parameters.AddWithValue("@pc_name", pc.pcName);
                    cmd.Parameters.AddWithValue("@user_name", pc.userName);
                    cmd.Parameters.AddWithValue("@version", pc.version);
                    cmd.Parameters.AddWithValue("@ip", pc.ip);
                    cmd.Parameters.AddWithValue("@mark", pc.pcMark);
                    // The row key comes from the uid argument, not from pc.uid.
                    cmd.Parameters.AddWithValue("@uid", uid);
                    // dept is a fixed constant that only the INSERT statement writes.
                    cmd.Parameters.AddWithValue("@dept", "00000000-0000-0000-0000-000000000000");

                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();

                    rst = true;
                }
            }
            catch
            {
            }

            // Returned after the catch, so rst stays false for any failure before the command
            // completed.
            DataBase.DBCPool.GetInstance().ReleaseConnection(DBConn);
            return rst;
        }
    }
}
