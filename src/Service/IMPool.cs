using System.Collections;
using System.Collections.Generic;

namespace TinyServer.Service
{
    class IMPool
    {
        static readonly IMPool instance = new IMPool();

        public static IMPool GetInstance()
        {
            return instance;
        }
        
        /// <summary>
        /// key-uid  value-List<string> 处于登录状态的客户端QQ集合
        /// </summary>
        readonly Hashtable htQQ = new Hashtable();

        private IMPool()
        {
        }

        /// <summary>
        /// Replaces the client's whole list, and the caller's list is stored without copying, so
        /// later edits show here.
        /// </summary>
        public void UpdateQQ(string uid, List<string> lstQQs)
        {
            QQInfo qqInfo = new QQInfo()
            {
                lstQQs = lstQQs
            };
            htQQ[uid] = qqInfo;
        }

        /// <summary>
        /// Builds a new flat list; an account reported by two clients appears twice.
        /// </summary>
        public List<string> GetCurrentOnlineQQ()
        {
            List<string> lstTotal = new List<string>();
            foreach (DictionaryEntry de in htQQ)
            {
                List<string> lstTemp = (de.Value as QQInfo).lstQQs;

                foreach (string strTemp in lstTemp)
                {
                    lstTotal.Add(strTemp);
                }
            }
            return lstTotal;
        }
    }
}
