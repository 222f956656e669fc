using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TinyServer.Dao;
using TinyServer.PO;

namespace TinyServer.Service.Others
{
    /// <summary>
    /// key-uid  value-ClientSession 终端会话
    /// </summary>
    class ClientSessionPool
    {
        static readonly ClientSessionPool instance = new ClientSessionPool();

        public static ClientSessionPool GetInstance()
        {
            return instance;
        }

        private Hashtable htSessions = new Hashtable();

        private ClientSessionPool()
        {
        }

        /// <summary>
        /// Replaces the pool with the sessions stored in tbl_client_session.
        /// </summary>
        public void Load()
        {
            Hashtable sessions = new Hashtable();
            foreach (ClientSession session in SessionDao.GetAllSessions())
            {
                sessions[session.uid] = session;
            }
            lock (htSessions.SyncRoot)
            {
                htSessions = sessions;
            }
        }

        public ClientSession GetSession(string uid)
        {
            lock (htSessions.SyncRoot)
            {
                return htSessions[uid] as ClientSession;
            }
        }

        /// <summary>
        /// The session of uid, added when the uid is new.
        /// </summary>
        public ClientSession GetOrAddSession(string uid)
        {
            lock (htSessions.SyncRoot)
            {
                ClientSession session = htSessions[uid] as ClientSession;
                if (session == null)
                {
                    session = new ClientSession { uid = uid };
                    htSessions[uid] = session;
                }
                return session;
            }
        }

        public List<ClientSession> GetSessions()
        {
            lock (htSessions.SyncRoot)
            {
                return htSessions.Values.Cast<ClientSession>().ToList();
            }
        }

        /// <summary>
        /// The terminal has read bit 'bit' of its mark: clear it and save the session.
        /// </summary>
        public void ACKNotifyMask(string uid, int bit)
        {
            ClientSession session = GetSession(uid);
            if (session != null)
            {
                session.mark &= ~(1 << bit);
                SessionDao.UpdateSession(session);
            }
        }
    }
}
