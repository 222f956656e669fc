/*
 * Holds a single public integer field, imkeywords, which starts at zero.
 */
namespace TinyServer.Service
{
    public class AlertData
    {
        public int imkeywords;
    }
}
