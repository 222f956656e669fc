/*
 * Two cookie result forms: a plain string or a cookie collection.
 */
using System;

namespace TinyServer.Util
{
    public enum ResultCookieType
    {
        String,
        CookieCollection,
    }
}
