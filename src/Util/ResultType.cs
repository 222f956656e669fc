/*
 * Two result forms: a string or bytes.
 */
using System;

namespace TinyServer.Util
{
    public enum ResultType
    {
        String,
        Byte,
    }
}
