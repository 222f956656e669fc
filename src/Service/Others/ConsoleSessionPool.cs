using System.Collections;

namespace TinyServer.Service.Others
{
    /// <summary>
    /// key-admin id  value-mark 管理员权限位，控制台读取
    /// </summary>
    class ConsoleSessionPool
    {
        static readonly ConsoleSessionPool instance = new ConsoleSessionPool();

        public static ConsoleSessionPool GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Internal so other classes can read the marks; writes here lock SyncRoot.
        /// </summary>
        internal readonly Hashtable htMarks = new Hashtable();

        private ConsoleSessionPool()
        {
        }

        public void SetSessionMark(string uid, int mark)
        {
            lock (htMarks.SyncRoot)
            {
                // A repeated uid overwrites its previous mark.
                htMarks[uid] = mark;
            }
        }
    }
}
