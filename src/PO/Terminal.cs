namespace TinyServer.PO
{
    /// <summary>
    /// One row of tbl_computer.
    /// </summary>
    public class Terminal
    {
        public string uid;
        public string ip;
        public string cpu;
        public string osName;
        public string userName;
        public string dept;
        public string memory;
        public string pcName;
        public string version;
        /// <summary>
        /// Cleared to 0 by AuthService.CheckAndSetAuth while the server is not activated; otherwise
        /// left as read.
        /// </summary>
        public int pcMark;
        public TerminalDetail detailInfo;
    }

    public class TerminalDetail
    {
        public int ntServer;
    }
}
