/*
 * Plain mutable holder of public fields: the string fields start as empty strings rather than
 * null, and the integer fields start at zero.
 */
namespace TinyServer.Service
{
    public class GlobalData
    {
        public string password = string.Empty;

        public string guid = string.Empty;

        public string company = string.Empty;

        public string user = string.Empty;

        public string phone = string.Empty;

        public string email = string.Empty;

        public string suffix = string.Empty;

        /// <summary>
        /// These integer fields have no initializer, so each starts at zero.
        /// </summary>
        public int cloudUpdate;

        public int reged;

        public int traceSuffix;

        public int global;

        public string webid = string.Empty;
    }
}
