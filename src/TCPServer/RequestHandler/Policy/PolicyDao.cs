namespace TinyServer.TCPServer.RequestHandler.Policy
{
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using TinyServer.DataBase;
    using TinyServer.PO;
    using TinyServer.Util;

    internal static class PolicyDao
    {
        public static List<Policy> GetUserPolicies(string uid)
        {
            List<Policy> policies = new List<Policy>();
            foreach (DataRow row in Query("SELECT * FROM tbl_policy WHERE uid=@uid;", uid, null).Tables[0].Rows)
            {
                policies.Add(new Policy
                {
                    policyID = DBHelper.GetInt(row["policy_id"]),
                    additional = DBHelper.GetString(row["additional"]),
                    time = Convert.ToDateTime(row["update_date"]).ToString("yyyy-MM-dd HH:mm:ss")
                });
            }
            return policies;
        }

        public static DataSet GetPolicyDetail(string uid, string id)
        {
            return Query("SELECT additional, update_date FROM tbl_policy WHERE uid=@uid AND policy_id=@id;", uid, id);
        }

        private static DataSet Query(string sql, string uid, string id)
        {
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            DataSet set = new DataSet();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    cmd.Parameters.AddWithValue("@id", id);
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
