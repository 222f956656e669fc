/*
 * Loads every department row from tbl_dept through a pooled MySQL connection and turns each row
 * into an OrganizationInfo, mapping the dept_name column to name. The connection is borrowed from
 * the DBCPool singleton and handed back before the rows are converted, so the conversion loop
 * holds no connection.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using TinyServer.DataBase;
using TinyServer.TCPServer.RequestHandler.Organization.PO;
using TinyServer.Util;

namespace TinyServer.TCPServer.RequestHandler.Organization
{
    static class OrganizationDao
    {
        /// <summary>
        /// 查询所有部门机构信息
        /// </summary>
        /// <returns></returns>
        public static List<OrganizationInfo> GetAllOrganizations()
        {
            // The connection is returned to the pool after the query even when the query fails,
            // because the catch logs the exception.
            MySqlConnection conn = DBCPool.GetInstance().GetConnection();
            DataSet dataSet = new DataSet();
            // SELECT * fetches all columns, but only id, parent and dept_name are read below.
            string strsql = "SELECT * FROM tbl_dept;";
            try
            {
                using (MySqlCommand mySqlCmd = new MySqlCommand(strsql, conn))
                using (MySqlDataAdapter myData = new MySqlDataAdapter(mySqlCmd))
                {
                    myData.Fill(dataSet);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "GetAllOrganizations", e.Message);
            }
            DBCPool.GetInstance().ReleaseConnection(conn);

            List<OrganizationInfo> organizations = new List<OrganizationInfo>();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // A row whose conversion throws is skipped without logging, so the list can hold
                // fewer entries than the table has rows. An empty table yields an empty list.
                try
                {               
                    OrganizationInfo info = new OrganizationInfo()
                    {
                        id = DBHelper.GetString(row["id"])
                       , parent = DBHelper.GetString(row["parent"])
                       , name = DBHelper.GetString(row["dept_name"])
                    };
                    organizations.Add(info);
                }
                catch
                {
                }
            }
            return organizations;
        }
    }
}
