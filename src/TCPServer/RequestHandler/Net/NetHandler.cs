/*
 * Serves network requests. It returns the caller's web ban list built from NetDao rows, traffic
 * figures for each session from ClientSessionPool, and global traffic from NetTraffic. It also
 * forwards a command to one client over the shared UDP socket. All replies except the forwarded
 * command carry an XML body; PushForwardCMD returns no body and only changes the error. These
 * methods read session objects from the pool and never modify them.
 */
namespace TinyServer.TCPServer.RequestHandler.Net
{
    using ServerCore.PO;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using TinyServer;
    using TinyServer.PO;
    using TinyServer.Service.Net;
    using TinyServer.Service.Others;
    using TinyServer.UDPServer.HeartBeat;
    using TinyServer.Util;

    internal static class NetHandler
    {
        /// <summary>
        /// Uses the first row of the first table returned for the uid and copies four columns into
        /// child elements of webBanListDto; the blackorwhite column becomes the type element.
        /// DBHelper.GetString turns each column value into the text written here.
        /// </summary>
        public static ResponseInfo GetWebBanList(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            DataSet ds = NetDao.GetWebBanList(req.uid);
            DataRow row = ds.Tables[0].Rows[0];
            string classname = DBHelper.GetString(row["classname"]);
            string keywords = DBHelper.GetString(row["keywords"]);
            string livetime = DBHelper.GetString(row["livetime"]);
            string type = DBHelper.GetString(row["blackorwhite"]);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("webBanListDto");
            doc.AppendChild(root);
            XmlElement node_classnames = doc.CreateElement("classNames");
            node_classnames.InnerText = classname;
            root.AppendChild(node_classnames);
            XmlElement node_keywords = doc.CreateElement("keywords");
            node_keywords.InnerText = keywords;
            root.AppendChild(node_keywords);
            XmlElement node_livetime = doc.CreateElement("liveTime");
            node_livetime.InnerText = livetime;
            root.AppendChild(node_livetime);
            XmlElement node_type = doc.CreateElement("type");
            node_type.InnerText = type;
            root.AppendChild(node_type);
            resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        public static ResponseInfo GetTOPNetTraffic(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            // Sorts every pooled session by lifetime received plus sent bytes, highest first. For
            // example, a session with 200 received and 700 sent (900) comes before one with 500
            // and 300 (800).
            List<ClientSession> sessions = ClientSessionPool.GetInstance().GetSessions().OrderByDescending(s => (s.totalRecvSize + s.totalSendSize)).ToList();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("netTrafficDtoes");
            doc.AppendChild(root);
            foreach (ClientSession session in sessions)
            {
                // Only sessions whose activeStatus is 1 are written. Inactive sessions still take
                // part in the sort but never appear, so the result can be an empty netTrafficDtoes
                // element.
                if (session.activeStatus == 1)
                {
                    XmlElement node = doc.CreateElement("netTrafficDto");
                    node.SetAttribute("uid", session.uid);
                    node.SetAttribute("ip", session.ip);
                    // Received byte counts go to down and totalDown, and sent byte counts go to up
                    // and totalUp, for both the current and the cumulative counters.
                    node.SetAttribute("down", session.recvSize.ToString());
                    node.SetAttribute("up", session.sendSize.ToString());
                    node.SetAttribute("totalDown", session.totalRecvSize.ToString());
                    node.SetAttribute("totalUp", session.totalSendSize.ToString());
                    root.AppendChild(node);
                }
            }
            resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// Reports the same attributes for the caller's own session, as a lone root element. Every
        /// exception is swallowed, including the one thrown when no session exists for the uid, so
        /// the response then has no stream and no success error.
        /// </summary>
        public static ResponseInfo GetUserNetTraffic(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            try
            {
                ClientSession session = ClientSessionPool.GetInstance().GetSession(req.uid);
                XmlDocument doc = new XmlDocument();
                XmlElement node = doc.CreateElement("netTrafficDto");
                node.SetAttribute("uid", session.uid);
                node.SetAttribute("ip", session.ip);
                node.SetAttribute("down", session.recvSize.ToString());
                node.SetAttribute("up", session.sendSize.ToString());
                node.SetAttribute("totalDown", session.totalRecvSize.ToString());
                node.SetAttribute("totalUp", session.totalSendSize.ToString());
                doc.AppendChild(node);
                resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            catch
            {
            }
            return resp;
        }

        public static ResponseInfo GlobalTraffic(RequestInfo req)
        {
            // Gives the same up and down values as the servstate element in GetGlobalState, but
            // under a response root with no alert count and no version.
            ResponseInfo resp = new ResponseInfo();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("response");
            root.SetAttribute("up", NetTraffic.GetInstance().GetSendPacketSizeIn5Sec().ToString());
            root.SetAttribute("down", NetTraffic.GetInstance().GetRecvPacketSizeIn5Sec().ToString());
            doc.AppendChild(root);
            resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// Reads uid, cmd and para from a ForwardCMD element, finds that uid's session, and sends
        /// cmd and para to the session's remote endpoint over UDPState.sock. An unknown uid or a
        /// malformed request throws from here up to the caller.
        /// </summary>
        public static ResponseInfo PushForwardCMD(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, Load does not resolve external DTDs or entities that
            // the client-supplied XML refers to.
            doc.XmlResolver = null;
            doc.Load(req.stream);
            XmlElement root = (XmlElement)doc.SelectSingleNode("ForwardCMD");
            string uid = root.GetAttribute("uid");
            string cmd = root.GetAttribute("cmd");
            string para = root.GetAttribute("para");
            ClientSession cs = ClientSessionPool.GetInstance().GetSession(uid);
            XmlDocument doc_resp = new XmlDocument();
            // Sessions with bHBEX set receive the PushMsg inside an HBEX envelope with CMD set to
            // 4; all other sessions receive a bare PushMsg. In both cases cmd and para are copied
            // unchanged.
            if (cs.bHBEX)
            {
                XmlElement hbex_node = doc_resp.CreateElement("HBEX");
                doc_resp.AppendChild(hbex_node);
                hbex_node.SetAttribute("CMD", 4.ToString());
                XmlElement pushMsg_node = doc_resp.CreateElement("PushMsg");
                hbex_node.AppendChild(pushMsg_node);
                pushMsg_node.SetAttribute("cmd", cmd);
                pushMsg_node.SetAttribute("para", para);
            }
            else
            {
                XmlElement pushMsg_node = doc_resp.CreateElement("PushMsg");
                doc_resp.AppendChild(pushMsg_node);
                pushMsg_node.SetAttribute("cmd", cmd);
                pushMsg_node.SetAttribute("para", para);
            }
            try
            {
                // The same datagram is sent three times. UDP does not guarantee delivery, so this
                // gives three chances for it to arrive, and the client may receive up to three
                // copies.
                UDPState.sock.SendTo(Encoding.UTF8.GetBytes(doc_resp.InnerXml), cs.remotePoint);
                UDPState.sock.SendTo(Encoding.UTF8.GetBytes(doc_resp.InnerXml), cs.remotePoint);
                UDPState.sock.SendTo(Encoding.UTF8.GetBytes(doc_resp.InnerXml), cs.remotePoint);
                // If any SendTo throws, the catch leaves the error unset, even though earlier
                // sends may already have gone out.
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            catch
            {
            }
            return resp;
        }
    }
}
