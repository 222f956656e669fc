using System.Collections.Generic;
using System.Collections;

namespace TinyServer.Service
{
    /// <summary>
    /// 延时消息推送，如在线辅导，断开后才将消息通知客户端
    /// </summary>
    class LazyPush
    {

        static readonly LazyPush instance = new LazyPush();

        public static LazyPush GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// key-uid   value-弹出的消息
        /// </summary>
        private readonly Hashtable pool = new Hashtable();

        private LazyPush()
        {
        }

        /// <summary>
        /// 数据获取之后立即移除
        /// </summary>
        public string GetMessage(string uid)
        {
            // Lookup and removal share one lock, so two concurrent callers never both receive the
            // same message.
            lock (pool.SyncRoot)
            {
                string message = pool[uid] as string;
                if (message != null)
                {
                    pool.Remove(uid);
                }
                return message;
            }
        }

        public void SetMessage(string uid, string message)
        {
            lock (pool.SyncRoot)
            {
                // A newer message replaces any unread one for this uid, so only the latest is
                // handed out.
                pool[uid] = message;
            }
        }

    }
}
