namespace ServerCore.PO
{
    /// <summary>
    /// The error sent back in the command field of the response header.
    /// </summary>
    public enum TSError
    {
        TS_ERROR_SUCCESS = 0,
        TS_ERROR_FAILED = 1,
        TS_ERROR_EXCEPTION = 2,
    }
}
