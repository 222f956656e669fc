/*
 * Reads and writes rows of tbl_admin by id, covering a permission mark integer and a profile. Each
 * method takes a connection from DBCPool and runs one parameterized statement. It swallows any
 * exception and hands the connection back before returning, so failures show up only as false or
 * null.
 */
using System;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using TinyServer.DataBase;
using TinyServer.PO;
using TinyServer.Util;

namespace TinyServer.Dao
{
    public static class AdminDao
    {
        public static bool SetAdminMark(string id, int mark)
        {
            bool ret = false;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            try
            {
                // Returns true once the UPDATE runs without throwing, whether or not any row
                // matched the id; it is false only when an exception was caught.
                using (MySqlCommand cmd = new MySqlCommand("UPDATE tbl_admin SET mark = @mark WHERE id=@id", conn))
                {
                    cmd.Parameters.AddWithValue("@mark", mark);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    ret = true;
                }
            }
            catch
            { }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return ret;
        }

        public static bool GetAdminMark(string id, ref int mark)
        {
            bool ret = false;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            try
            {
                int count = 0;
                DataSet ds = new DataSet();
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM tbl_admin WHERE id=@id;", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    using (MySqlDataAdapter adp = new MySqlDataAdapter(cmd))
                    {
                        count = adp.Fill(ds);
                    }
                }
                // Succeeds only when exactly one row matches. With zero rows, or more than one, it
                // returns false and leaves the caller's mark as it was, since mark is written only
                // inside this branch.
                if (count == 1)
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    mark = Convert.ToInt32(row["mark"]);
                    ret = true;
                }
            }
            catch
            { }
            DBCPool.GetInstance().ReleaseConnection(conn);
            return ret;
        }

        public static AdminProfile GetAdminProfile(string id)
        {
            AdminProfile admin = null;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            try
            {
                int row_count = 0;
                DataSet ds = new DataSet();
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM tbl_admin WHERE id=@id;", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    using (MySqlDataAdapter adp = new MySqlDataAdapter(cmd))
                    {
                        row_count = adp.Fill(ds);
                    }
                }
                // A profile is built only for exactly one matching row. super_admin counts as true
                // only when it equals 1, so 0 or 2 both give false. A conversion error falls into
                // the catch and yields null.
                if (row_count == 1)
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    admin = new AdminProfile
                    {
                        ID = DBHelper.GetString(row["id"]),
                        AdminName = DBHelper.GetString(row["name"]),
                        SuperAdmin = (Convert.ToInt32(row["super_admin"]) == 1)
                    };
                }
            }
            catch
            {
                admin = null;
            }

            //释放连接
            DBCPool.GetInstance().ReleaseConnection(conn);

            return admin;
        }
    }
}
