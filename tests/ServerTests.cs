using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace HallowTests
{
    public class ServerTests
    {
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            Thread server = new Thread(HallowServer.Init.Main);
            // A background thread, so the server does not keep the test process alive after the
            // last test.
            server.IsBackground = true;
            server.Start();
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                // Tries to connect every 100 ms. After 20 s the filter lets the SocketException
                // escape; Lazy then keeps that exception, so every later StartServer rethrows it.
                try
                {
                    new TcpClient("127.0.0.1", 15220).Close();
                    return true;
                }
                catch (SocketException) when (watch.ElapsedMilliseconds < 20000)
                {
                    Thread.Sleep(100);
                }
            }
        });

        /// <summary>
        /// Runs the server's own Init.Main on a background thread, once for all tests.
        /// </summary>
        internal static void StartServer()
        {
            Assert.True(Started.Value);
        }

        /// <summary>
        /// Sends one tab-ended packet and reads up to the reply's tab, or "" when the server closes.
        /// </summary>
        private static string Exchange(TcpClient client, string packet)
        {
            client.ReceiveTimeout = 10000;
            NetworkStream stream = client.GetStream();
            byte[] data = Encoding.ASCII.GetBytes(packet + "\t");
            stream.Write(data, 0, data.Length);
            StringBuilder reply = new StringBuilder();
            int read;
            // ReadByte gives -1 when the server closes the connection, which ends the loop. A
            // reply cut off that way comes back without its tab, and an immediate close gives "".
            // A 0 byte also ends the loop.
            while ((read = stream.ReadByte()) > 0)
            {
                reply.Append((char)read);
                if (read == '\t') break;
            }
            return reply.ToString();
        }

        private static string Login(string username, string password)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 15220))
            {
                // The values are inserted without escaping, so callers pass plain letters only.
                return Exchange(client, "{\"CMD\":\"LOGIN\",\"VAL\":{\"username\":\"" + username + "\",\"password\":\"" + password + "\"}}");
            }
        }

        [Fact]
        public void LoginAnswersTrueOnlyForTheTestAccount()
        {
            StartServer();
            // The whole text is compared, so the member order (CMD before VAL), the unquoted bool
            // and the trailing tab are all checked.
            Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":true}\t", Login("test", "test"));
            Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":false}\t", Login("test", "wrong"));
            Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":false}\t", Login("nobody", "test"));
        }

        [Fact]
        public void PacketSplitAcrossReceivesIsJoined()
        {
            StartServer();
            using (TcpClient client = new TcpClient("127.0.0.1", 15220))
            {
                byte[] start = Encoding.ASCII.GetBytes("{\"CMD\":\"LOGIN\",\"VAL\":");
                client.GetStream().Write(start, 0, start.Length);
                // The first part arrives with no tab. The server must hold it until the rest and
                // the tab arrive, then answer once.
                Thread.Sleep(200);
                Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":true}\t", Exchange(client, "{\"username\":\"test\",\"password\":\"test\"}}"));
            }
        }

        [Fact]
        public void ConcurrentLoginsAllAnswer()
        {
            StartServer();
            string[] replies = new string[64];
            Thread[] clients = new Thread[8];
            for (int c = 0; c < clients.Length; c++)
            {
                // first is copied on each loop pass, so each thread fills its own eight of the 64
                // slots and no two threads write the same index.
                int first = c * 8;
                clients[c] = new Thread(() =>
                {
                    for (int i = first; i < first + 8; i++) replies[i] = Login("test", "test");
                });
                clients[c].Start();
            }
            foreach (Thread client in clients) client.Join();
            Assert.All(replies, reply => Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":true}\t", reply));
        }

        [Fact]
        public void InvalidCommandDropsOnlyThatClient()
        {
            StartServer();
            using (TcpClient client = new TcpClient("127.0.0.1", 15220))
            {
                // An unknown command gets no reply, only a closed connection. The login that
                // follows shows the server still serves other clients.
                Assert.Equal("", Exchange(client, "{\"CMD\":\"DELETE\",\"VAL\":\"\"}"));
            }
            Thread.Sleep(200);
            Assert.Equal("{\"CMD\":\"LOGIN_RET\",\"VAL\":true}\t", Login("test", "test"));
        }
    }
}
