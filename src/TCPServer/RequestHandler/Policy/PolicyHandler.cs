/*
 * Returns the requesting uid's policies by merging two sources. The in-memory PolicyPool is read
 * first, and PolicyDao supplies entries the pool does not have. GetPolicies lists policies, and a
 * pool entry wins over a database row with the same policyID. GetPolicyDetail returns one policy's
 * additional text and time, reading the database when the pool lacks usable values.
 */
namespace TinyServer.TCPServer.RequestHandler.Policy
{
    using ServerCore.PO;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Xml;
    using TinyServer;
    using TinyServer.Dao;
    using TinyServer.PO;
    using TinyServer.Service.Others;
    using TinyServer.Util;

    internal static class PolicyHandler
    {
        public static ResponseInfo GetPolicies(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("policyDtoes");
            doc.AppendChild(root);
            // ACKNotifyMask is called with the caller's uid and 0 before any policy is read, so
            // the call happens even when no policies exist.
            ClientSessionPool.GetInstance().ACKNotifyMask(req.uid, 0);
            List<Policy> list = PolicyPool.GetInstance().GetUserPolicies(req.uid);
            if (list != null)
            {
                foreach (Policy po in list)
                {
                    // Pool entries in DELETE state are left out of the output but remain in list.
                    // Because of that, the loop below also skips database rows with their IDs.
                    if (po.state != PolicyState.DELETE)
                    {
                        XmlElement node = doc.CreateElement("Policy");
                        node.SetAttribute("policyId", po.policyID.ToString());
                        node.SetAttribute("uid", req.uid);
                        node.SetAttribute("time", po.time);
                        node.SetAttribute("additional", po.additional);
                        root.AppendChild(node);
                    }
                }
            }
            List<Policy> policyLst = PolicyDao.GetUserPolicies(req.uid);
            if (policyLst != null)
            {
                foreach (Policy p in policyLst)
                {
                    // Each database row is matched by a linear scan of the pool list. For example,
                    // pool IDs {1,2} and database IDs {2,3} produce 1 and 2 from the pool, then
                    // only 3 from the database.
                    bool add = true;
                    if (list != null)
                    {
                        foreach (Policy po in list)
                        {
                            if (po.policyID == p.policyID)
                            {
                                add = false;
                                break;
                            }
                        }
                    }
                    if (add)
                    {
                        XmlElement node = doc.CreateElement("Policy");
                        node.SetAttribute("policyId", p.policyID.ToString());
                        node.SetAttribute("uid", req.uid);
                        node.SetAttribute("time", p.time);
                        node.SetAttribute("additional", p.additional);
                        root.AppendChild(node);
                    }
                }
            }
            // One non-null source is enough for success, and empty lists still count, giving an
            // empty policyDtoes element. Only when both sources are null does the response have no
            // stream.
            if ((list != null) || (policyLst != null))
            {
                resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            return resp;
        }

        /// <summary>
        /// Compares the requested id as a string against each policyID.ToString(), so "07" does not
        /// match 7. Any failure is swallowed and leaves the response without a stream: malformed
        /// XML, a missing policy element, or no database row.
        /// </summary>
        public static ResponseInfo GetPolicyDetail(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            try
            {
                XmlDocument req_doc = new XmlDocument();
                req_doc.XmlResolver = null;
                req_doc.Load(req.stream);
                XmlNode pNode = req_doc.SelectSingleNode("policy");
                string id = ((XmlElement)pNode).GetAttribute("id");
                string addi = null;
                string updatedate = null;
                List<Policy> policyLst = PolicyPool.GetInstance().GetUserPolicies(req.uid);
                if (policyLst != null)
                {
                    foreach (Policy r in policyLst)
                    {
                        if (r.policyID.ToString().Equals(id))
                        {
                            addi = r.additional;
                            updatedate = r.time;
                            break;
                        }
                    }
                }
                // The database is read when either value is null or empty, which also covers a
                // policy that is not in the pool at all. Both values are then taken from the first
                // row.
                if (string.IsNullOrEmpty(addi) || string.IsNullOrEmpty(updatedate))
                {
                    DataRow row = PolicyDao.GetPolicyDetail(req.uid, id).Tables[0].Rows[0];
                    addi = DBHelper.GetString(row["additional"]);
                    // update_date is reformatted as yyyy-MM-dd HH:mm:ss text before it goes into
                    // the time attribute.
                    updatedate = Convert.ToDateTime(row["update_date"]).ToString("yyyy-MM-dd HH:mm:ss");
                }
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Policy");
                // The id is echoed exactly as the client sent it.
                root.SetAttribute("policyId", id);
                root.SetAttribute("uid", req.uid);
                root.SetAttribute("time", updatedate);
                doc.AppendChild(root);
                XmlElement node = doc.CreateElement("additional");
                // additional is sent as element text rather than as an attribute, so it is escaped
                // as text content.
                node.InnerText = addi;
                root.AppendChild(node);
                resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            catch
            {
            }
            return resp;
        }
    }
}
