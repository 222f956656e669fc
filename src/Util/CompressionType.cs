/*
 * Lists the compression choices: none, GZip, BZip2 and Zip.
 */
namespace TinyServer.Util
{
    public enum CompressionType
    {
        UnCompression,
        GZip,
        BZip2,
        Zip,
    }
}
