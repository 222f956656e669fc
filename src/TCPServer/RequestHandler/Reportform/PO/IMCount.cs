namespace TinyServer.TCPServer.RequestHandler.Reportform.PO
{
    /// <summary>
    /// A terminal's number of chat messages on one date.
    /// </summary>
    class IMCount
    {
        public string date;
        public int count;
    }
}
