namespace TinyServer.TCPServer.RequestHandler.File
{
    using ServerCore.PO;
    using System.IO;
    using TinyServer.Util;

    internal static class FileHandler
    {
        /// <summary>
        /// Sends the file at ServerProfile.TSData + req.uri; a missing file keeps the default error.
        /// </summary>
        public static ResponseInfo DownloadFileHandle(RequestInfo req)
        {
            ResponseInfo resp = new ResponseInfo();
            string path = ServerProfile.TSData + req.uri.Replace('\\', Path.DirectorySeparatorChar);
            if (System.IO.File.Exists(path))
            {
                resp.stream = new MemoryStream(System.IO.File.ReadAllBytes(path));
                resp.error = TSError.TS_ERROR_SUCCESS;
            }
            return resp;
        }
    }
}
