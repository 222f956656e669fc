namespace TinyServer.Bean
{
    /// <summary>
    /// One terminal's counts of the day.
    /// </summary>
    class BasicStat
    {
        public int webTotalCount;
        public int webRiskCount;
        public int mailCount;
        public int leakCount;
    }
}
