using System;
using MySql.Data.MySqlClient;
using TinyServer.DataBase;
using TinyServer.Service.Alarm.PO;

namespace TinyServer.Service.Alarm
{
    class AlarmService
    {
        static readonly AlarmService instance = new AlarmService();

        public static AlarmService GetInstance()
        {
            return instance;
        }

        private AlarmService()
        {
        }

        /// <summary>
        /// 未读告警数量
        /// </summary>
        public int GetUnreadAlertCount()
        {
            int count = 0;
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM tbl_alert WHERE state=@state;", conn))
                {
                    // The state is bound as its integer value.
                    cmd.Parameters.AddWithValue("@state", (int)AlarmState.Unread);
                    // ExecuteScalar returns COUNT(*) boxed, so it is converted rather than cast.
                    count = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch
            {
            }
            // Released after the try block, so a failed query still hands the connection back and
            // reports 0.
            DBCPool.GetInstance().ReleaseConnection(conn);
            return count;
        }
    }
}
