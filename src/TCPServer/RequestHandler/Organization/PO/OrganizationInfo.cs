/*
 * Department row fields, defaulting to empty strings rather than null.
 */
using TinyServer.Util;

namespace TinyServer.TCPServer.RequestHandler.Organization.PO
{
    class OrganizationInfo
    {
        public string id = "";
        public string parent = "";
        public string name = "";
    }
}
