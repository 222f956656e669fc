using System.Configuration;

namespace TinyServer.Util
{
    /// <summary>
    /// The settings of App.config's appSettings, which the build puts beside the program as
    /// TinyServer.dll.config.
    /// </summary>
    static class ServerProfile
    {
        public static string MySQLConnection;
        public static string TSData;
        public static int TCPPort;
        public static int UDPPort;

        public static void Load()
        {
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(typeof(ServerProfile).Assembly.Location).AppSettings.Settings;
            MySQLConnection = settings["MySQLConnection"].Value;
            TSData = settings["TSData"].Value;
            TCPPort = int.Parse(settings["TCPPort"].Value);
            UDPPort = int.Parse(settings["UDPPort"].Value);
        }
    }
}
