using System;
using System.Net;

namespace TinyServer.PO
{
    /// <summary>
    /// One terminal's state as its heartbeats report it, mirrored into tbl_client_session.
    /// </summary>
    public class ClientSession
    {
        public const int MARK_DECRYPT = 1 << 1;

        public string uid;
        public string wid;
        public string ip;
        public int activeStatus;
        public DateTime updateTime;
        public int sendSize;
        public int recvSize;
        public int totalSendSize;
        public int totalRecvSize;
        public bool bHBEX;
        public IPEndPoint remotePoint;
        public int servPort;
        public int userPort;
        public int connectionType;
        /// <summary>
        /// Notify bits that the terminal reads from each heartbeat answer.
        /// </summary>
        internal int mark;

        public int GetMark()
        {
            return mark;
        }

        public void SetMark(int mark)
        {
            this.mark |= mark;
        }
    }
}
