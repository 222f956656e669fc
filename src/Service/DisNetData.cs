/*
 * Plain integer fields; on starts at 0, time at 1, up and down at 300.
 */
namespace TinyServer.Service
{
    public class DisNetData
    {
        public int on;

        public int time = 1;

        public int up = 300;

        public int down = 300;
    }
}
