/*
 * Three kinds of post data: a string, bytes, or a file path.
 */
using System;

namespace TinyServer.Util
{
    public enum PostDataType
    {
        String,
        Byte,
        FilePath,
    }
}
