namespace TinyServer
{
    /// <summary>
    /// Stand-in for the maker's licence key check, which is not part of this program. It refuses
    /// every machine, so the server is never Activated.
    /// </summary>
    static class LicenceCheck
    {
        public static bool Verify(string machineCode)
        {
            return false;
        }
    }
}
