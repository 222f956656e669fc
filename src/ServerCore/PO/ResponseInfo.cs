using System.IO;

namespace ServerCore.PO
{
    /// <summary>
    /// A handler's answer; it reports a failure until the handler sets success.
    /// </summary>
    public class ResponseInfo
    {
        public TSError error = TSError.TS_ERROR_FAILED;
        public Stream stream;
    }
}
