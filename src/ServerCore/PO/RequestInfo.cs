using System.IO;

namespace ServerCore.PO
{
    /// <summary>
    /// One TCP request: the terminal's uid from the header and the body as a stream.
    /// </summary>
    public class RequestInfo
    {
        public string uid;
        public string uri;
        public Stream stream;
    }
}
