using System.Collections.Generic;

namespace TinyServer.Service
{
    /// <summary>
    /// Holds one client's logged-in account list as a value in IMPool.
    /// </summary>
    class QQInfo
    {
        public List<string> lstQQs = new List<string>();
    }
}
