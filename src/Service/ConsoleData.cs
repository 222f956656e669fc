/*
 * Declares an empty public class with no fields or members.
 */
namespace TinyServer.Service
{
    public class ConsoleData
    {
    }
}
