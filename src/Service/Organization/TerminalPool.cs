using System.Collections.Generic;
using TinyServer.Dao;
using TinyServer.PO;

namespace TinyServer.Service.Organization
{
    /// <summary>
    /// The terminals of tbl_computer, as last read by Refresh.
    /// </summary>
    class TerminalPool
    {
        static readonly TerminalPool instance = new TerminalPool();

        public static TerminalPool GetInstance()
        {
            return instance;
        }

        private List<Terminal> terminals = new List<Terminal>();

        private TerminalPool()
        {
        }

        public void Refresh()
        {
            // Replaces the list as a whole; a list handed out earlier is not changed by this
            // refresh.
            terminals = TerminalDao.GetAllTerminals();
        }

        public List<Terminal> GetTerminals()
        {
            // Returns the shared list itself, not a copy.
            return terminals;
        }
    }
}
