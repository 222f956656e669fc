namespace NSEC.Common
{
    /// <summary>
    /// A website's class, as the number the console sends.
    /// </summary>
    public enum WebType
    {
    }
}
