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
            // A uid with no rows gives an empty list, not null; PolicyPool caches that list.
            foreach (DataRow row in MySQLHelper.Query("SELECT * FROM tbl_policy WHERE uid=@uid;", new MySqlParameter("@uid", uid)).Tables[0].Rows)
            {
                // A NULL additional reads as an empty string; update_date becomes yyyy-MM-dd
                // HH:mm:ss text.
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
            // Both values are bound as parameters; id is compared against policy_id.
            return MySQLHelper.Query("SELECT additional, update_date FROM tbl_policy WHERE uid=@uid AND policy_id=@id;", new MySqlParameter("@uid", uid), new MySqlParameter("@id", id));
        }
    }
}
