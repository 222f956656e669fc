using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TinyServer.Service
{
    /// <summary>
    /// key-domain  value-WebInfo 网址分类，保存在内存中
    /// </summary>
    class WebClassService
    {
        static readonly WebClassService instance = new WebClassService();

        public static WebClassService GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Keyed by domain; every access locks SyncRoot.
        /// </summary>
        private readonly Hashtable htWebs = new Hashtable();

        private WebClassService()
        {
        }

        public WebInfo Get(string domain)
        {
            lock (htWebs.SyncRoot)
            {
                // An unknown domain gives null.
                return htWebs[domain] as WebInfo;
            }
        }

        public void Set(string domain, WebInfo info)
        {
            lock (htWebs.SyncRoot)
            {
                // Setting an existing domain replaces its info.
                htWebs[domain] = info;
            }
        }

        public List<WebInfo> GetAllWebs()
        {
            lock (htWebs.SyncRoot)
            {
                // The values are copied into a new list under the lock, so callers can iterate it
                // without holding the lock.
                return htWebs.Values.Cast<WebInfo>().ToList();
            }
        }
    }
}
