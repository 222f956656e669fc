namespace TinyServer
{
    /// <summary>
    /// Stand-in for the licence dongle, a device this program cannot reach. It finds none.
    /// </summary>
    static class UKey
    {
        public static bool Find()
        {
            return false;
        }
    }
}
