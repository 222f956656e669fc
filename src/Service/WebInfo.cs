using NSEC.Common;

namespace TinyServer.Service
{
    /// <summary>
    /// Describes one monitored website by its name and domain.
    /// </summary>
    class WebInfo
    {
        public string name;
        public string domain;
        public int related;
        public WebType type;
    }
}
