/*
 * Keeps web-domain classifications in WebClassService. One handler stores a single classification
 * sent by the client, and the other returns all stored entries as XML. Both handle WebType as its
 * integer value, so WebClassHandler writes the same numbers that SetWebClassHandler parses.
 */
namespace TinyServer.TCPServer.RequestHandler.Web
{
    using NSEC.Common;
    using ServerCore.PO;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using TinyServer;
    using TinyServer.Service;
    using TinyServer.Service.Others;

    internal static class WebHandler
    {
        public static ResponseInfo SetWebClassHandler(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            XmlDocument req_doc = new XmlDocument();
            req_doc.XmlResolver = null;
            req_doc.Load(req.stream);
            XmlElement wNode = (XmlElement)req_doc.SelectSingleNode("WebClass");
            // Expects a WebClass element with domain, related and type attributes. If related or
            // type is missing or not numeric, int.Parse throws and the exception reaches the
            // caller. The cast accepts any integer, including values with no named WebType.
            WebInfo wInfo = new WebInfo
            {
                domain = wNode.GetAttribute("domain"),
                related = int.Parse(wNode.GetAttribute("related")),
                type = (WebType)int.Parse(wNode.GetAttribute("type"))
            };
            // The domain is passed to Set as the key, so a later request with the same domain uses
            // the same key.
            WebClassService.GetInstance().Set(wInfo.domain, wInfo);
            resp.error = TSError.TS_ERROR_SUCCESS;
            return resp;
        }

        public static ResponseInfo WebClassHandler(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("WebClasses");
            doc.AppendChild(root);
            List<WebInfo> webLst = WebClassService.GetInstance().GetAllWebs();
            foreach (WebInfo web in webLst)
            {
                XmlElement node = doc.CreateElement("item");
                node.SetAttribute("domain", web.domain);
                node.SetAttribute("type", ((int)web.type).ToString());
                node.SetAttribute("related", web.related.ToString());
                root.AppendChild(node);
            }
            resp.error = TSError.TS_ERROR_SUCCESS;
            resp.stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.InnerXml));
            return resp;
        }
    }
}
