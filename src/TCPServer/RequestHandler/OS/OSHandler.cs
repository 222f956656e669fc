/*
 * Serves client requests for OS-level policy and logs. Most handlers look up one database row,
 * usually for req.uid, copy its columns into a new XML element, and return that document's UTF-8
 * bytes as the response stream with a success code. The two log handlers go the other way. They
 * parse a request body of child elements into PowerEvent or APPLog records and pass the whole list
 * to OSDao in a single save call. Each handler works only on its own locals, so the handlers share
 * no state and may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TinyServer.TCPServer.RequestHandler.OS.PO;
using TinyServer.Util;
using ServerCore.PO;

namespace TinyServer.TCPServer.RequestHandler.OS
{
    static class OSHandler
    {

        #region 功能限制灵活管控

        /// <summary>
        /// 获取软件黑白名单信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo GetAppBanList(RequestInfo req)
        {
            // Only the first row of the result is used. There is no try block here, so a failed
            // lookup or an empty table throws out of the handler to its caller.
            ResponseInfo resp = new ResponseInfo();
            //Getting policy from database
            var policy = OSDao.GetAppBanList(req.uid).Tables[0].Rows[0];

            string policyXml = DBHelper.GetString(policy["appban"]);
            string liveTime = DBHelper.GetString(policy["livetime"]);

            XmlDocument response = new XmlDocument();
            var root = response.CreateElement("appBanDto");
            root.SetAttribute("liveTime", liveTime);
            // The stored policy XML travels as an attribute value, so serialization escapes its
            // markup. A stored "<x/>" appears in InnerXml as "&lt;x/&gt;", and the client must
            // read the attribute and parse it again.
            root.SetAttribute("xml", policyXml);
            root.SetAttribute("uid", req.uid);
            response.AppendChild(root);

            // InnerXml holds only the root element, with no XML declaration, and
            // Encoding.UTF8.GetBytes adds no byte order mark.
            resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(response.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// 获取用户策略
        /// </summary>
        /// <param name="req">External:req.uid(String) User uid</param>
        /// <returns></returns>
        public static ResponseInfo GetGPolicyInfo(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            //Getting policy from database
            var policy = OSDao.GetGPolicyInfo(req.uid).Tables[0].Rows[0];

            // Unlike the other handlers, this reads the column with ToString instead of
            // DBHelper.GetString, so a DBNull value becomes an empty string.
            string policyXml = policy["gpolicy"].ToString();

            XmlDocument response = new XmlDocument();
            var root = response.CreateElement("gPolicyDto");
            response.AppendChild(root);
            var _policyXml = response.CreateElement("policyXml");
            root.AppendChild(_policyXml);
            // InnerText escapes the policy markup, so gPolicyDto carries it as character data
            // inside policyXml rather than as child elements.
            _policyXml.InnerText = policyXml;

            resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(response.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// 获取设备连接配置信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo GetDevConInfo(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            string policyXml = DBHelper.GetString(OSDao.GetDevConInfo(req.uid).Tables[0].Rows[0]["policyxml"]);
            XmlDocument response = new XmlDocument();
            var root = response.CreateElement("devConDto");
            response.AppendChild(root);
            // As in GetAppBanList, the policy XML is escaped into the root's xml attribute.
            root.SetAttribute("xml", policyXml);
            resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(response.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// 获取USB设备限制信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo GetRegUSBInfo(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing XmlResolver stops Load from fetching external DTDs or entities named in
                // the request body.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(req.stream);
                // The record id comes from the id attribute of a root element named request, not
                // from req.uid. If that element is missing, the cast yields null and the call
                // throws into the catch below.
                var usbInfo = OSDao.GetRegUSBInfo((xmlDoc.SelectSingleNode("request") as XmlElement).GetAttribute("id"));
                var ret = usbInfo.Tables[0].Rows[0];

                string id =  DBHelper.GetString(ret["id"]);
                string friname = DBHelper.GetString(ret["friname"]);
                // Both timestamps use a 24-hour pattern, so a time of 2:05:09 pm is written as
                // 14:05:09 after the date part.
                string lastuse_date = Convert.ToDateTime(ret["lastuse_date"]).ToString("yyyy-MM-dd HH:mm:ss");
                string reg_date = Convert.ToDateTime(ret["reg_date"]).ToString("yyyy-MM-dd HH:mm:ss");
                string remark = DBHelper.GetString(ret["remark"]);

                XmlDocument response = new XmlDocument();
                var root = response.CreateElement("regedUDiskDto");
                root.SetAttribute("id", id);
                root.SetAttribute("friname", friname);
                root.SetAttribute("lastusedate", lastuse_date);
                root.SetAttribute("regdate", reg_date);
                root.SetAttribute("remark", remark);

                response.AppendChild(root);
                resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(response.InnerXml));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                // On any failure the message goes only to the console, and resp is returned
                // without a stream or an error code being assigned here.
                Console.WriteLine(ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// 获取ACK认证(已经废止，无意义)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo ACKPowerMark(RequestInfo req)
        {
            // The request is ignored, and the reply is a success code with no stream.
            var resp = new ResponseInfo() { error = TSError.TS_ERROR_SUCCESS };
            return resp;
        }

        /// <summary>
        /// 获取只读大容量存储信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo GetROUDInfo(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            var roudInfo = OSDao.GetROUDInfo(req.uid);
            var ret = roudInfo.Tables[0].Rows[0];
            string access1 = DBHelper.GetString(ret["access1"]);
            string access2 = DBHelper.GetString(ret["access2"]);
            string access3 = DBHelper.GetString(ret["access3"]);
            string roIDs = DBHelper.GetString(ret["ro_ids"]);
            // type is read as an integer and later written back as its decimal text.
            int type = DBHelper.GetInt(ret["type"]);

            XmlDocument response = new XmlDocument();

            var root = response.CreateElement("rouDiskDto");
            response.AppendChild(root);

            var _access1 = response.CreateElement("access1");
            var _access2 = response.CreateElement("access2");
            var _access3 = response.CreateElement("access3");
            var _roIDs = response.CreateElement("roIDs");
            var _type = response.CreateElement("type");
            // uId is not read from the database row; it is filled from req.uid below.
            var _uId = response.CreateElement("uId");



            _access1.InnerText = access1;
            _access2.InnerText = access2;
            _access3.InnerText = access3;
            _roIDs.InnerText = roIDs;
            _type.InnerText = type.ToString();
            _uId.InnerText = req.uid;

            root.AppendChild(_access1);
            root.AppendChild(_access2);
            root.AppendChild(_access3);
            root.AppendChild(_roIDs);
            root.AppendChild(_type);
            root.AppendChild(_uId);

            resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(response.InnerXml));
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        /// <summary>
        /// 电源事件记录
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo PowerEventRecordHandler(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            try
            {
                List<PowerEvent> powerEvents = new List<PowerEvent>();
                XmlDocument req_doc = new XmlDocument();
                req_doc.XmlResolver = null;
                req_doc.Load(req.stream);
                // SelectSingleNode matches only a root element named PowerEvents. Any other root
                // gives null, the loop then throws into the outer catch, and resp is returned with
                // its error code untouched.
                var req_powerEvents = req_doc.SelectSingleNode("PowerEvents") as XmlElement;
                foreach (var node in req_powerEvents.ChildNodes)
                {
                    // Each child is parsed on its own. A non-element node (for which the cast
                    // yields null), or an id that is missing or not an integer such as id="x",
                    // throws here, and only that child is dropped.
                    try
                    {
                        PowerEvent powerEvent = new PowerEvent()
                        {
                            uid = req.uid
                        , id = int.Parse((node as XmlElement).GetAttribute("id"))
                        , time = (node as XmlElement).GetAttribute("time")
                        , additional = (node as XmlElement).GetAttribute("additional")
                        };
                        powerEvents.Add(powerEvent);
                    }catch { }
                }

                // The success code is set only when the DAO returns true. The list is passed even
                // when every child was dropped and it is empty.
                if (OSDao.SavePowerEvents(powerEvents))
                {
                    resp.error = TSError.TS_ERROR_SUCCESS;
                }
            }
            catch { }
            // Load and parse failures are swallowed, so the caller cannot tell them apart from a
            // save that returned false.
            return resp;
        }

        /// <summary>
        /// DLP应用程序日志
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static ResponseInfo APPLogHandler(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            try
            {
                List<APPLog> logs = new List<APPLog>();
                XmlDocument req_doc = new XmlDocument();
                req_doc.XmlResolver = null;
                req_doc.Load(req.stream);
                // Same flow as PowerEventRecordHandler, with APPLogs as the expected root element
                // name.
                var req_APPLogs = req_doc.SelectSingleNode("APPLogs") as XmlElement;
                foreach (var node in req_APPLogs.ChildNodes)
                {
                    // pid is the only parsed field, so a missing or non-numeric pid drops that
                    // entry. Absent string attributes become empty strings through GetAttribute.
                    try
                    {
                        APPLog log = new APPLog()
                        {
                            uid = req.uid
                            ,
                            sha256 = (node as XmlElement).GetAttribute("sha256")
                            ,
                            file = (node as XmlElement).GetAttribute("file")
                            ,
                            start_time = (node as XmlElement).GetAttribute("start_time")
                            ,
                            exit_time = (node as XmlElement).GetAttribute("exit_time")
                            ,
                            pid = int.Parse((node as XmlElement).GetAttribute("pid"))
                            ,
                            time = (node as XmlElement).GetAttribute("time")
                        };
                        logs.Add(log);
                    }
                    catch { }
                }

                // Success again depends solely on SaveAPPLogs returning true.
                if (OSDao.SaveAPPLogs(logs))
                {
                    resp.error = TSError.TS_ERROR_SUCCESS;
                }
            }
            catch { }
            return resp;
        }

        #endregion
    }
}
