/*
 * Two integer constants: BIT_NEWMESSAGE is 0 and BIT_DEAPP is 1.
 */
namespace TinyServer.PO
{
    static class AdminMask
    {
        public const int BIT_NEWMESSAGE = 0;
        public const int BIT_DEAPP = 1;
    }
}
