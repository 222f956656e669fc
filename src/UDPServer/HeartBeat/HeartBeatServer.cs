using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using TinyServer.Dao;
using TinyServer.PO;
using TinyServer.Service.Net;
using TinyServer.Service.Others;
using TinyServer.Util;

namespace TinyServer.UDPServer.HeartBeat
{
    /// <summary>
    /// Receives the terminals' heartbeats on UDPState.sock:
    /// &lt;HB uid="U" up="N" down="N" system_port="N" user_port="N" connection_type="N"/&gt;
    /// (root HBEX for the extended push format), and answers &lt;HB mark="M"/&gt;.
    /// </summary>
    static class HeartBeatServer
    {
        public static void Start(int port)
        {
            // The socket is shared through UDPState.sock, so replies leave from the heartbeat
            // port.
            UDPState.sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            UDPState.sock.Bind(new IPEndPoint(IPAddress.Any, port));
            // One background thread handles every datagram in turn.
            new Thread(Receive) { IsBackground = true }.Start();
        }

        private static void Receive()
        {
            while (true)
            {
                UDPState state = new UDPState(new IPEndPoint(IPAddress.Any, 0));
                try
                {
                    EndPoint remote = state.client;
                    // ReceiveFrom fills remote with the sender, which is stored so the reply goes
                    // back to that address.
                    int len = UDPState.sock.ReceiveFrom(state.buffer, ref remote);
                    state.client = (IPEndPoint)remote;
                    NetTraffic.GetInstance().AddRecvPacketSize(len);
                    // Any exception here, whether from bad XML or a failed send, is logged and the
                    // loop continues.
                    HandleHeartBeat(state, len);
                }
                catch (Exception ex)
                {
                    // A datagram that is not a heartbeat is dropped.
                    Logger.Log(LOG_LEVEL.WARNING, "HeartBeat", ex.Message);
                }
            }
        }

        private static void HandleHeartBeat(UDPState state, int len)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs named in the datagram are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(Encoding.UTF8.GetString(state.buffer, 0, len));
            XmlElement root = doc.DocumentElement;
            string uid = root.GetAttribute("uid");
            // Other root names and a missing or empty uid are dropped without a reply.
            if ((root.Name != "HB" && root.Name != "HBEX") || string.IsNullOrEmpty(uid))
            {
                return;
            }

            // The first heartbeat of a uid creates its session.
            ClientSession session = ClientSessionPool.GetInstance().GetOrAddSession(uid);
            session.ip = state.client.Address.ToString();
            session.remotePoint = state.client;
            session.bHBEX = root.Name == "HBEX";
            session.activeStatus = 1;
            session.updateTime = DateTime.Now;
            // up and down are per-heartbeat amounts added to the running totals below; a missing
            // value counts as 0.
            session.sendSize = StringHelper.StringToInt(root.GetAttribute("up"), 0);
            session.recvSize = StringHelper.StringToInt(root.GetAttribute("down"), 0);
            session.totalSendSize += session.sendSize;
            session.totalRecvSize += session.recvSize;
            session.servPort = StringHelper.StringToInt(root.GetAttribute("system_port"), 0);
            session.userPort = StringHelper.StringToInt(root.GetAttribute("user_port"), 0);
            session.connectionType = StringHelper.StringToInt(root.GetAttribute("connection_type"), 0);
            // Each heartbeat persists the session.
            SessionDao.UpdateSession(session);

            XmlDocument answer = new XmlDocument();
            // The reply reuses the received root name, so an HBEX sender gets an HBEX reply.
            XmlElement node = answer.CreateElement(root.Name);
            node.SetAttribute("mark", session.GetMark().ToString());
            answer.AppendChild(node);
            byte[] data = Encoding.UTF8.GetBytes(answer.InnerXml);
            UDPState.sock.SendTo(data, state.client);
            NetTraffic.GetInstance().AddSendPacketSize(data.Length);
        }
    }
}
