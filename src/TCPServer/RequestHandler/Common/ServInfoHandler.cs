/*
 * Answers server-information requests from TCP clients. Each method takes a RequestInfo and
 * returns a ResponseInfo whose stream holds a UTF-8 body, usually a single XML element with its
 * values stored as attributes. The methods keep no state of their own; they read from TerminalDao,
 * NetTraffic, AlarmService, Activation and the executing assembly. GetKey builds no body itself
 * and passes the request to the file download handler. The other methods set TS_ERROR_SUCCESS only
 * after a body exists.
 */
namespace TinyServer.TCPServer.RequestHandler.Common
{
    using ServerCore.PO;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using TinyServer;
    using TinyServer.Dao;
    using TinyServer.PO;
    using TinyServer.Service;
    using TinyServer.Service.Alarm;
    using TinyServer.Service.Net;
    using TinyServer.TCPServer.RequestHandler.File;

    internal static class ServInfoHandler
    {
        /// <summary>
        /// Looks up the terminal for the caller's uid and returns an AuthInfo element whose mark
        /// attribute is the terminal's pcMark. If no terminal is found, the new ResponseInfo comes
        /// back untouched, so it has no stream and its error field keeps its default.
        /// </summary>
        public static ResponseInfo GetAuthInfo(RequestInfo req)
        {
            ResponseInfo res = new ResponseInfo();
            Terminal terminal = TerminalDao.GetTerminal(req.uid);
            if (terminal == null)
            {
                return res;
            }
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("AuthInfo");
            doc.AppendChild(root);
            root.SetAttribute("mark", terminal.pcMark.ToString());
            // No XML declaration was added to doc, so InnerXml is only the element itself, for
            // example <AuthInfo mark="3" />.
            res.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            res.error = TSError.TS_ERROR_SUCCESS;
            return res;
        }

        /// <summary>
        /// Combines the NetTraffic send counter (as up), the receive counter (as down), the unread
        /// alert count and the server version into one servstate element.
        /// </summary>
        public static ResponseInfo GetGlobalState(RequestInfo req)
        {
            ResponseInfo info = new ResponseInfo();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("servstate");
            root.SetAttribute("up", NetTraffic.GetInstance().GetSendPacketSizeIn5Sec().ToString());
            root.SetAttribute("down", NetTraffic.GetInstance().GetRecvPacketSizeIn5Sec().ToString());
            root.SetAttribute("unreadalert", AlarmService.GetInstance().GetUnreadAlertCount().ToString());
            // GetExecutingAssembly is the assembly that contains this handler, so this reports
            // that binary's version as dot-separated parts, for example 1.2.0.0.
            root.SetAttribute("servversion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            doc.AppendChild(root);
            info.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            info.error = TSError.TS_ERROR_SUCCESS;
            return info;
        }

        /// <summary>
        /// Overwrites req.uri in place with a fixed path under static\config, then delegates, so
        /// the uri the client sent is ignored. Any code that still holds req after this call sees
        /// the new uri.
        /// </summary>
        public static ResponseInfo GetKey(RequestInfo req)
        {
            req.uri = @"\static\config\NSec.nKey";
            return FileHandler.DownloadFileHandle(req);
        }

        public static ResponseInfo GetMachineCode(RequestInfo req)
        {
            ResponseInfo res = new ResponseInfo();
            string code;
            bool hasUkey;
            Activation.GetInstance().GetEncodeMachineCode(out code, out hasUkey);
            if (!string.IsNullOrEmpty(code))
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("root");
                root.SetAttribute("code", code);
                // The flag is written as "1" or "0" instead of bool.ToString()'s "True" or
                // "False". If the code is null or empty, the response goes out with no stream and
                // no success error.
                root.SetAttribute("ukey", hasUkey ? "1" : "0");
                doc.AppendChild(root);
                res.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
                res.error = TSError.TS_ERROR_SUCCESS;
            }
            return res;
        }

        public static ResponseInfo GetServerTime(RequestInfo req)
        {
            ResponseInfo info = new ResponseInfo();
            DateTime now = DateTime.Now;
            // The body is plain text, not XML: the server's local wall-clock time in yyyy-MM-dd
            // HH:mm:ss form, on a 24-hour clock, with no zone offset.
            info.stream = new MemoryStream(Encoding.UTF8.GetBytes(now.ToString("yyyy-MM-dd HH:mm:ss")));
            info.error = TSError.TS_ERROR_SUCCESS;
            return info;
        }

        public static ResponseInfo GetServerVersion(RequestInfo req)
        {
            // This is the same version string as servversion in GetGlobalState, sent as a bare
            // text body.
            return new ResponseInfo { error = TSError.TS_ERROR_SUCCESS, stream = new MemoryStream(Encoding.UTF8.GetBytes(Assembly.GetExecutingAssembly().GetName().Version.ToString())) };
        }
    }
}
