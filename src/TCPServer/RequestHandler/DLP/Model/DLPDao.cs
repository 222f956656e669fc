namespace TinyServer.TCPServer.RequestHandler.DLP.Model
{
    using MySql.Data.MySqlClient;
    using System;
    using System.Data;
    using TinyServer.DataBase;
    using TinyServer.PO.DLP;
    using TinyServer.TCPServer.RequestHandler.DLP.PO;
    using TinyServer.Util;

    /// <summary>
    /// Approval chains are stored as the XML of ProcessApprovalModel.ConvertObjToXml.
    /// </summary>
    internal static class DLPDao
    {
        public static DESBasicPara GetDESBasicPara(string guid)
        {
            DataRow row = QueryRow("SELECT * FROM tbl_des_basicpara WHERE guid=@guid;", guid);
            if (row == null)
            {
                return null;
            }
            // The time is returned as 24-hour yyyy-MM-dd HH:mm:ss text; valid is true only for a
            // stored 1.
            return new DESBasicPara
            {
                guid = DBHelper.GetString(row["guid"]),
                time = Convert.ToDateTime(row["time"]).ToString("yyyy-MM-dd HH:mm:ss"),
                para = DBHelper.GetString(row["para"]),
                valid = DBHelper.GetInt(row["valid"]) == 1
            };
        }

        /// <summary>
        /// The process stored under the first guid of a ';'-separated list, or null.
        /// </summary>
        public static ApprovalProcess GetApprovalProcess(string ids)
        {
            // Only the first guid is looked up: "proc1;proc2" reads proc1.
            DataRow row = QueryRow("SELECT * FROM tbl_des_approvalprocess WHERE guid=@guid;", ids.Split(';')[0]);
            if (row == null)
            {
                return null;
            }
            // The process column holds the XML written by ConvertObjToXml.
            return new ApprovalProcess
            {
                guid = DBHelper.GetString(row["guid"]),
                name = DBHelper.GetString(row["name"]),
                lstLinks = ProcessApprovalModel.ConvertXmlToObj(DBHelper.GetString(row["process"]))
            };
        }

        public static DeApp GetDecryptionApplication(string guid)
        {
            DataRow row = QueryRow("SELECT * FROM tbl_des_deapp WHERE guid=@guid;", guid);
            if (row == null)
            {
                return null;
            }
            // A NULL count or state reads as 0, and a NULL reason as an empty string.
            return new DeApp
            {
                guid = DBHelper.GetString(row["guid"]),
                uid = DBHelper.GetString(row["uid"]),
                reason = DBHelper.GetString(row["reason"]),
                time = Convert.ToDateTime(row["time"]).ToString("yyyy-MM-dd HH:mm:ss"),
                count = DBHelper.GetInt(row["count"]),
                state = DBHelper.GetInt(row["state"]),
                lstLinks = ProcessApprovalModel.ConvertXmlToObj(DBHelper.GetString(row["process"]))
            };
        }

        /// <summary>
        /// Stores the application's state and chain.
        /// </summary>
        public static bool UpdateDeAppInfo(DeApp deApp)
        {
            // Stays false only if the update throws. A guid that matches no row still returns
            // true.
            bool ret = false;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand("UPDATE tbl_des_deapp SET state=@state, process=@process WHERE guid=@guid;", conn))
                {
                    cmd.Parameters.AddWithValue("@state", deApp.state);
                    // The chain is written as the InnerXml of the converted document, the form
                    // ConvertXmlToObj reads back above.
                    cmd.Parameters.AddWithValue("@process", ProcessApprovalModel.ConvertObjToXml(deApp.lstLinks).InnerXml);
                    cmd.Parameters.AddWithValue("@guid", deApp.guid);
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
            }
            catch
            {
            }
            // Released after the try block, also when the update failed.
            DBCPool.GetInstance().ReleaseConnection(conn);
            return ret;
        }

        private static DataRow QueryRow(string sql, string guid)
        {
            DataSet set = MySQLHelper.Query(sql, new MySqlParameter("@guid", guid));
            // Null when the query yields no table or no rows; with several rows only the first is
            // used.
            return set.Tables.Count > 0 && set.Tables[0].Rows.Count > 0 ? set.Tables[0].Rows[0] : null;
        }
    }
}
