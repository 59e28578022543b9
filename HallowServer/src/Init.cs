/*
 * Opens one MySQL connection shared by all clients, listens on TCP port 15220, and runs
 * HandleClientComm on a new thread for each accepted socket. That thread turns received bytes into
 * tab-terminated packets, decodes each as a JSON object and passes its CMD and VAL to a
 * ClientWrapper. When the receive loop ends, for whatever reason, the wrapper closes the socket.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySql.Data.MySqlClient;
using Microsoft.JScript;
using Commons;

namespace HallowServer
{
    class Init
    {
        public static TcpListener tcpListener;

        public static ASCIIEncoding encoder = new ASCIIEncoding();

        //MySQL Details
        public static string database = "arena";
        public static string dbhost = "localhost";
        public static string dbuser = "root";
        public static string dbpass = "";

        public static MySqlConnection MySQLconn;

        [MTAThread]
        public static void Main()
        {
            Console.WriteLine("*============================================================*");
            Console.WriteLine("| Hallow[Online] Server 2.0.0                                |");
            Console.WriteLine("*============================================================*");
            Console.WriteLine("");

            //Setup MySQL

            MySQLconn = new MySqlConnection("Database=" + database + ";Data Source=" + dbhost + ";User Id=" + dbuser + ";Password=" + dbpass);
            // This must be open before the first accept, because each ClientWrapper copies this
            // field when it is constructed.
            MySQLconn.Open();


            Logging.Log("SVR", "Connected to MySQL!");
            tcpListener = new TcpListener(IPAddress.Any, 15220);
            
            tcpListener.Start();
            Logging.Log("SVR", "IP and Port listening for connections...");

            while (true)
            {
                // AcceptSocket blocks until a client connects; the loop has no exit, so Main runs
                // until the process stops.
                Socket socketForClient = tcpListener.AcceptSocket();
                Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                
                clientThread.Start(socketForClient);
            }
        }

        public static void HandleClientComm(object client)
        {
            Socket connected = (Socket)client;
            ClientWrapper clientSim = new ClientWrapper(connected); // Class of our client.
            // The text after the last tab, a packet still being received.
            string pending = "";

            while (true)
            {
                try
                {
                    byte[] buffer = new byte[4096];
                    // Receive returns 0 when the peer closes, which ends the loop.
                    int bytesRead = connected.Receive(buffer);
                    if (bytesRead == 0) break;

                    string str = pending;

                    for (int i = 0; i < bytesRead; i++)
                    {
                        // Each byte becomes one char, so bytes are read as single-byte text.
                        str += System.Convert.ToChar(buffer[i]);
                    }

                    string[] Packets;
                    // Packets are tab-terminated; a packet split across receives waits in pending
                    // until its tab arrives. Trimming the trailing tab avoids an empty last element.
                    pending = str.Substring(str.LastIndexOf('\t') + 1);
                    // For example, "a\tb\tc" leaves pending "c" and str "a\tb\t", which becomes
                    // the packets "a" and "b". With no tab at all, LastIndexOf gives -1, so
                    // pending keeps the whole text, str is empty and the loop waits for more
                    // bytes.
                    str = str.Substring(0, str.Length - pending.Length);
                    if (str.Length == 0) continue;
                    str = str.TrimEnd('\t');
                    Packets = str.Split('\t');


                    for (int i = 0; i < Packets.Length; i++)
                    {
                        HallowJS JSON = new HallowJS();
                        JSObject Packet = (JSObject)JSON.Decode(Packets[i]);

                        // A CMD that is not a string is only logged; the packet is skipped and the
                        // connection stays open.
                        if (Packet["CMD"].GetType() == typeof(string))
                        {
                            clientSim.PacketProcess(Packet["CMD"].ToString(), Packet["VAL"]);
                        }
                        else
                        {
                            Logging.Log("CLIENT", "Failed to process packet due to command. Packet CMD type: " + Packet["CMD"].GetType().ToString());
                        }
                    }
                }
                catch
                {
                    // Any exception ends the loop and closes the client, including a failed
                    // receive, a packet that does not cast to a JSObject, or an error thrown while
                    // processing it.
                    break;
                }
            }
            clientSim.Close();
        }
    }
}
