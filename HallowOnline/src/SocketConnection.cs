using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Text;
using Commons;

namespace HallowOnline
{
    /// <summary>
    /// Holds a single static TCP connection to the local server. Messages in both directions are
    /// JSON texts, each ended by a tab character.
    /// </summary>
    class SocketConnection
    {
        public static HallowJS JSON = new HallowJS();

        public static Thread clientThread;
        public static ASCIIEncoding encoder = new ASCIIEncoding();
        public static TcpClient tcpClient = null;
        public static bool Connected = false;

        [MTAThread]
        public static void Start()
        {

            //Create the socket
            tcpClient = new TcpClient();
            

            //Connect to the Server
            System.Console.WriteLine("Connecting to server...");
            //This says to connect to port 15220, on the same computer as the client is on (127.0.0.1)
            try
            {
                // The receive thread is started only after Connect succeeds, so a failed connect
                // leaves Connected false.
                tcpClient.Connect("127.0.0.1", 15220);

                //Mark this so that the system knows its online, before the thread can mark it offline
                Connected = true;

                //Create Thread
                clientThread = new Thread(ProcessSocketData);
                clientThread.Start();
                System.Console.WriteLine("Connected to server!");
            }
            catch
            {
                System.Console.WriteLine("Failed to connect to server...");
                Connected = false;

            }
        }

        public static void ProcessSocketData()
        {
            // The text after the last tab, a message still being received.
            string pending = "";
            while (true)
            {
                // Each Read may hold several messages, or only part of one. The part after the last
                // tab waits in pending until the rest arrives.
                Stream ns = tcpClient.GetStream();

                byte[] data = new byte[4096];
                try
                {
                    // A Read of zero means the server closed the connection, which ends the loop.
                    int bytesRead = ns.Read(data, 0, data.Length);
                    if (bytesRead == 0) break;
                    string datatext = pending;

                    for (int i = 0; i < bytesRead; i++)
                    {
                        datatext += Convert.ToChar(data[i]);
                    }

                    pending = datatext.Substring(datatext.LastIndexOf('\t') + 1);
                    datatext = datatext.Substring(0, datatext.Length - pending.Length);
                    if (datatext.Length == 0) continue;

                    //Remove any TABs from the end of the string, usually only occurs when a network stream expects more data, but we don't have that much
                    datatext = datatext.TrimEnd('\t');

                    // Tabs separate messages. For example, "A\tB\t" is trimmed and split into "A"
                    // and "B".
                    string[] dspl = datatext.Split('\t');

                    for (int i = 0; i < dspl.Length; i++)
                    {
                        Microsoft.JScript.JSObject json = (Microsoft.JScript.JSObject)JSON.Decode(dspl[i]);

                        // A JSON packet with no CMD, or with a non-string CMD, is skipped. Any
                        // other exception ends the connection.
                        if (json["CMD"].GetType() == typeof(string))
                        {
                            PacketProcessor.PacketProcess(json["CMD"].ToString(), json["VAL"]);
                        }
                    }
                }
                catch
                {
                    break;
                }
                
            }
            System.Console.WriteLine("Disconnected from server...");
            Connected = false;
        }
        public static void Disconnect()
        {
            if (tcpClient != null) tcpClient.Close();
        }
        public static void SocketSend(string data)
        {
            try
            {
                // Tabs inside the payload are replaced with spaces so they cannot break the
                // message framing.
                data = System.Text.RegularExpressions.Regex.Replace(data, "\t", " ");
                Stream ns = tcpClient.GetStream();
                // ASCII encoding turns characters outside ASCII into '?'.
                byte[] sentdata = encoder.GetBytes(data + "\t");
                ns.Write(sentdata, 0, sentdata.Length);
            }
            catch
            {
            }
        }
    }
}
