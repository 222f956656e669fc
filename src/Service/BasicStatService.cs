/*
 * Builds per-user counters for today in memory. On first use, the singleton runs three MySQL
 * queries over today's mail, web-visit and rank-3 leak rows and adds one to a field of each row's
 * BasicStat. The loaders and outside callers share one Hashtable keyed by uid. All reads and
 * writes go through Get and Set, which lock the table's SyncRoot. Get never returns null because
 * it creates a zeroed record for an unknown uid.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Collections;
using TinyServer.DataBase;
using MySql.Data.MySqlClient;
using System.Data;
using TinyServer.Bean;
using TinyServer.Util;
namespace TinyServer.Service
{
    class BasicStatService
    {
        private static BasicStatService instance;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// The lock ensures the constructor runs only once when first calls race. Because the
        /// constructor runs Load, the first caller waits on all three queries while holding the
        /// lock.
        /// </summary>
        public static BasicStatService GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new BasicStatService();
                }
            }
            return instance;
        }

        /// <summary>
        /// Maps uid strings to BasicStat objects, and every method here reads or writes it under
        /// its SyncRoot.
        /// </summary>
        private Hashtable htStat = new Hashtable();

        /// <summary>
        ///  初始化
        /// </summary>
        private BasicStatService()
        {
            Load();
        }

        /// <summary>
        /// Returns the live stored object, so callers change the table's entry directly. Two calls
        /// to Get("u1") give the same instance, and an increment through one shows through the
        /// other. Field updates after return happen outside the lock.
        /// </summary>
        public BasicStat Get(string uid)
        {
            BasicStat stat = null;
            lock (htStat.SyncRoot)
            {
                stat = htStat[uid] as BasicStat;
                if (stat == null)
                {
                    stat = new BasicStat();
                    htStat[uid] = stat;
                }
            }
            return stat;
        }

        /// <summary>
        /// Replaces the entry for uid. In the loaders the stat passed is the one Get already
        /// stored, so the call only stores it again.
        /// </summary>
        public void Set(string uid, BasicStat stat)
        {
            lock (htStat.SyncRoot)
            {
                htStat[uid] = stat;
            }
        }

        public void Clean()
        {
            lock (htStat.SyncRoot)
            {
                // Empties the table rather than reloading; later Get calls start every user at
                // zero.
                htStat.Clear();
            }
        }

        /// <summary>
        /// Runs mail, web, then leak, each on its own connection. A failure in one is logged by
        /// that method and the next still runs.
        /// </summary>
        private void Load()
        {
            MailStat();
            WebStat();
            LeakStat();
        }

        //获取网址信息
        private void WebStat()
        {
            MySqlConnection myConn = MySQLHelper.GetConnection();
            DataSet dsRes = new DataSet();
            // date(date)=curdate() keeps only rows dated today by the database server's clock.
            String strQuery = "select * from tbl_webrecord where date(date)=curdate();";
            try
            {
               
                //Open connection
               
                myConn.Open();
                //create command and assign the query and connection object;
                
                using (MySqlCommand cmd = new MySqlCommand(strQuery, myConn))
                {
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(dsRes);
                    }
                }
             
                // The empty per-row catch skips a row that fails, for example on a missing column,
                // and the loop goes on to the rest.
                foreach (DataRow dr in dsRes.Tables[0].Rows)
                {
                    try
                    {                        
                        string uid = DBHelper.GetString(dr["uid"]);
                        BasicStat stat = Get(uid);
                        // Every row adds to the total, whether or not its domain is known.
                        stat.webTotalCount++;
                        string domain = DBHelper.GetString(dr["domain"]);
                        // The risk count rises only when a WebInfo is found for the domain and its
                        // related field is 0. Unknown domains add to the total alone.
                        WebInfo webInfo = WebClassService.GetInstance().Get(domain);
                        if (webInfo != null)
                        {
                            if (webInfo.related == 0)
                            {
                                stat.webRiskCount++;
                            }
                        }
                        Set(uid, stat);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "WebStat", e.Message);
            }
            // Reached even when the query fails, since the outer catch logs the error and leaves
            // that count at zero.
            myConn.Close();
        }

          //获取邮件信息
        private void MailStat()
        {
            MySqlConnection myConn = MySQLHelper.GetConnection();
            DataSet dsRes = new DataSet();
            String strQuery = "select * from tbl_mail where date(date)=curdate();";
            try
            {

                //Open connection

                myConn.Open();
                //create command and assign the query and connection object;

                using (MySqlCommand cmd = new MySqlCommand(strQuery, myConn))
                {
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(dsRes);
                    }
                }

                // Rows sharing a uid add up. Three rows today for "u1" leave its mailCount at 3.
                foreach (DataRow dr in dsRes.Tables[0].Rows)
                {
                    try
                    {
                        string uid = DBHelper.GetString(dr["uid"]);
                        BasicStat stat = Get(uid);
                        stat.mailCount++;
                        Set(uid, stat);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "MailStat", e.Message);
            }
            // Runs after both the success path and the logged failure, so the connection is closed
            // either way.
            myConn.Close();
        }

        //获取泄漏信息
        private void LeakStat()
        {
            MySqlConnection myConn = MySQLHelper.GetConnection();
            DataSet dsRes = new DataSet();
            // Only today's rows with rank 3 are counted, so other ranks never reach leakCount.
            String strQuery = "select * from tbl_leaktrack where date(date)=curdate() and rank=3;";
            try
            {

                //Open connection

                myConn.Open();
                //create command and assign the query and connection object;

                using (MySqlCommand cmd = new MySqlCommand(strQuery, myConn))
                {
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(dsRes);
                    }
                }

                foreach (DataRow dr in dsRes.Tables[0].Rows)
                {
                    try
                    {
                        string uid = DBHelper.GetString(dr["uid"]);
                        BasicStat stat = Get(uid);
                        stat.leakCount++;
                        Set(uid, stat);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LOG_LEVEL.ERROR, "LeakStat", e.Message);
            }
            myConn.Close();
        }
    }
}
