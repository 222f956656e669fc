using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using TinyServer.DataBase;
using TinyServer.Util;
using Xunit;

namespace TinyServer.Tests
{
    /// <summary>
    /// xUnit builds one Server for every class in this collection and runs their tests one at a
    /// time.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }

    /// <summary>
    /// Empties the database and starts the real server once, on loopback test ports.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// These ports differ from 8891 and 8892, which the separately started program in
        /// ServerTests listens on.
        /// </summary>
        public const int TcpPort = 28891;
        public const int UdpPort = 28892;

        public Server()
        {
            // The overrides follow Load and come before Start, so the server starts on the test
            // ports with an empty data directory.
            ServerProfile.Load();
            ServerProfile.TCPPort = TcpPort;
            ServerProfile.UDPPort = UdpPort;
            ServerProfile.TSData = Directory.CreateTempSubdirectory("tinyserver").FullName + "/";
            // Every table in the current schema is emptied once, before Start. Nothing is cleared
            // between tests.
            foreach (object table in Column("SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE()"))
            {
                Sql("DELETE FROM " + table);
            }
            Program.Start();
        }

        /// <summary>
        /// Runs sql with values as @p0, @p1, ...; returns the first column of the result.
        /// </summary>
        public static object[] Column(string sql, params object[] values)
        {
            // Each call opens its own connection. The values are bound as @p0, @p1 and so on
            // rather than spliced into the text.
            using (MySqlConnection conn = MySQLHelper.GetConnection())
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    System.Collections.Generic.List<object> column = new System.Collections.Generic.List<object>();
                    while (reader.Read())
                    {
                        column.Add(reader[0]);
                    }
                    return column.ToArray();
                }
            }
        }

        public static void Sql(string sql, params object[] values)
        {
            // Statements that return no rows simply give an empty array here.
            Column(sql, values);
        }

        public static object Scalar(string sql, params object[] values)
        {
            // This throws when the query returns no row.
            return Column(sql, values)[0];
        }

        public static (short error, string body) Request(short command, string uid = "", string body = "")
        {
            // Each call opens a new connection. Use the stream overload to send several requests
            // on one connection.
            using (TcpClient client = new TcpClient("127.0.0.1", TcpPort))
            {
                return Request(client.GetStream(), command, uid, body);
            }
        }

        /// <summary>
        /// Sends the 48-byte header (version, command, dataLen, 40 bytes of uid) and the body.
        /// </summary>
        public static (short error, string body) Request(NetworkStream stream, short command, string uid, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            byte[] header = new byte[48];
            // Bytes 0-1 (version) stay zero. Command 2 with length 258 gives the bytes
            // 0,0,2,0,2,1,0,0. A uid longer than 40 ASCII bytes makes CopyTo throw.
            BitConverter.GetBytes(command).CopyTo(header, 2);
            BitConverter.GetBytes((uint)data.Length).CopyTo(header, 4);
            Encoding.ASCII.GetBytes(uid).CopyTo(header, 8);
            stream.Write(header);
            stream.Write(data);
            // The reply header reuses the same buffer, with the error in bytes 2-3 and the body
            // length in bytes 4-7. ReadExactly throws if the connection closes early.
            stream.ReadExactly(header);
            byte[] answer = new byte[BitConverter.ToUInt32(header, 4)];
            stream.ReadExactly(answer);
            return (BitConverter.ToInt16(header, 2), Encoding.UTF8.GetString(answer));
        }

        public static XElement Xml(short command, string uid = "", string body = "")
        {
            (short error, string answer) = Request(command, uid, body);
            Assert.Equal(0, error);
            return XElement.Parse(answer);
        }

        public static XElement Receive(UdpClient udp)
        {
            IPEndPoint from = null;
            return XElement.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
        }

        public static XElement HeartBeat(UdpClient udp, string xml, int port = UdpPort)
        {
            // With this timeout, a missing reply fails the test after 5 seconds instead of
            // hanging. It also applies to later Receive calls on the same socket.
            udp.Client.ReceiveTimeout = 5000;
            udp.Send(Encoding.UTF8.GetBytes(xml), new IPEndPoint(IPAddress.Loopback, port));
            return Receive(udp);
        }
    }
}
