/*
 * Builds one XML snapshot of the department tree and the known terminals for a client. Departments
 * come from OrganizationDao and become item elements under Organizations. Terminals come from the
 * TerminalPool singleton, which is refreshed first, and each one is joined by uid with its
 * ClientSession from ClientSessionPool to add status, port and connection attributes under
 * Terminals. The finished document is returned as UTF-8 bytes, or an exception code is returned on
 * any failure.
 */
using System;
using System.Xml;
using System.IO;
using NSEC.Common;
using TinyServer.TCPServer.RequestHandler.Organization.PO;
using TinyServer.Service.Organization;
using TinyServer.Service.Others;
using TinyServer.Util;
using TinyServer.PO;
using ServerCore.PO;

namespace TinyServer.TCPServer.RequestHandler.Organization
{
    static class OrganizationHandler
    {
        /// <summary>
        /// 获取部门组织机构图
        /// </summary>
        /// <returns></returns>
        public static ResponseInfo GetOrganizationAndTerminals(RequestInfo req)
        {
            var resp = new ResponseInfo();

            try
            {
                XmlDocument _xmlDoc = new XmlDocument();
                var _root = _xmlDoc.CreateElement("OrganizationInfo");
                _xmlDoc.AppendChild(_root);

                var _orgNode = _xmlDoc.CreateElement("Organizations");
                _root.AppendChild(_orgNode);

                var _orgInfos = OrganizationDao.GetAllOrganizations();
                foreach (var _org in _orgInfos)
                {
                    var _item = _xmlDoc.CreateElement("item");
                    // Department items use the attribute names ID, Parent and Name. Terminal items
                    // below use lower-case names and link to a department through parent_id.
                    _item.SetAttribute("ID", _org.id);
                    _item.SetAttribute("Parent", _org.parent);
                    _item.SetAttribute("Name", _org.name);
                    _orgNode.AppendChild(_item);
                }



                var _termsNode = _xmlDoc.CreateElement("Terminals");
                _root.AppendChild(_termsNode);

                // Refresh is called before GetTerminals, so the list is read from the pool only
                // after it has been refreshed.
                TerminalPool.GetInstance().Refresh();
                var terminals = TerminalPool.GetInstance().GetTerminals();
                foreach (var terminal in terminals)
                {
                    var session = ClientSessionPool.GetInstance().GetSession(terminal.uid);
                    // A terminal with no session gets a placeholder whose updateTime is now, so
                    // offline_time shows the time of this request. Its other attributes come from
                    // whatever a new ClientSession holds by default.
                    if (session == null) session = new ClientSession()
                    {
                        updateTime = DateTime.Now
                    };

                    var _item = _xmlDoc.CreateElement("item");
                    _item.SetAttribute("uid", terminal.uid);
                    _item.SetAttribute("ip", terminal.ip);
                    _item.SetAttribute("mark", terminal.pcMark.ToString());
                    _item.SetAttribute("offline_time", session.updateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    _item.SetAttribute("status", session.activeStatus.ToString());
                    _item.SetAttribute("system_port", session.servPort.ToString());
                    _item.SetAttribute("user_port", session.userPort.ToString());
                    _item.SetAttribute("connection_type", session.connectionType.ToString());
                    _item.SetAttribute("name", terminal.userName);
                    _item.SetAttribute("version", terminal.version);
                    _item.SetAttribute("parent_id", terminal.dept);
                  
                    // NTServer is written only when detail info exists, so clients must treat this
                    // attribute as optional.
                    if (terminal.detailInfo!=null)
                    {
                        _item.SetAttribute("NTServer", terminal.detailInfo.ntServer.ToString());
                    }
                    
                    _termsNode.AppendChild(_item);
                }

                //送出响应
                resp.stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(_xmlDoc.InnerXml));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the DAO or the pools, is logged and reported
                // as TS_ERROR_EXCEPTION, and no stream is set in that case.
                Logger.Log(LOG_LEVEL.ERROR, ex, "GetOrganizationAndTerminals");
                resp.error = TSError.TS_ERROR_EXCEPTION;
            }

            return resp;
        }
    }
}
