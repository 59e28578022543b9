using System;
using System.Net.Sockets;
using System.Text;
using MySql.Data.MySqlClient;
using Microsoft.JScript;
using Commons;

namespace HallowServer
{
    /// <summary>
    /// One instance per accepted socket; it lives on that socket's receive thread and is closed by
    /// it.
    /// </summary>
    class ClientWrapper
    {
        public Socket socket;
        private ASCIIEncoding encoder = new ASCIIEncoding();
        /// <summary>
        /// Every client shares the single connection opened in Main; Login locks it while it
        /// queries.
        /// </summary>
        public MySqlConnection MySQLconn = Init.MySQLconn;
        public static HallowJS JSON = new HallowJS();
        public int Connection_Start_Time = Commons.Math.Epoch();

        public Boolean LoggedIn = false;
        public int userid = 0;

        public ClientWrapper(object client)
        {
            Logging.Log("CLIENT", "Connection made.");
            socket = (Socket)client;
        }

        /// <summary>
        /// Expects a JSObject with string "username" and "password" members; the password is passed
        /// through Filters.md5 before comparison, so the table stores that form.
        /// </summary>
        public void Login(object VAL)
        {
            JSObject lVAL = (JSObject)VAL;
            string username = Filters.ChatTXT((string)lVAL["username"]);
            string password = Filters.md5((string)lVAL["password"]);
            // Clients run on their own threads and share one connection, so only one of them
            // queries it at a time.
            lock (MySQLconn)
            {
                MySqlCommand command = new MySqlCommand("SELECT * FROM accounts WHERE (username = ?username) and (password = ?password)", MySQLconn);
                command.Parameters.AddWithValue("?username", username);
                command.Parameters.AddWithValue("?password", password);
                command.Prepare();
                Console.WriteLine(command.CommandText);
                MySqlDataReader DataReader = command.ExecuteReader();
            
                // Any matching row sets LoggedIn; column 0 is taken as the user id and column 1 as the
                // name, so the table's column order matters.
                while (DataReader.Read())
                {
                    LoggedIn = true;
                    userid = DataReader.GetInt32(0);
                    Logging.Log("SVR", DataReader.GetString(1) + " logged in.");
                }
                
                // The reader must be closed before this connection can run another command.
                DataReader.Close();
            }

            JSObject data = new JSObject();
            data["CMD"] = "LOGIN_RET";
            // Replies false when no row matched, and still true if an earlier login on this client
            // succeeded.
            data["VAL"] = LoggedIn;
            this.SendPacket(data);
        }

        public void PacketProcess(string CMD, object VAL)
        {
            switch (CMD)
            {
                case "LOGIN":
                    // A LOGIN whose VAL is not an object is ignored without a reply or disconnect.
                    if (VAL.GetType() == typeof(JSObject)) Login(VAL);
                    break;

                // Any command other than LOGIN closes the socket; the receive loop then fails and
                // exits.
                default:
                    Logging.Log("CLIENT", "Disconnected for invalid packet command!");
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Runs twice after an invalid command (from PacketProcess, then after the receive loop), so
        /// only a socket that is still connected is disconnected.
        /// </summary>
        public void Close()
        {
            if (socket.Connected) socket.Disconnect(true);
            socket.Close();
            Logging.Log("CLIENT", "Connection closed.");
        }

        public void SendPacket(object data)
        {
            // Each packet ends with a tab, the same framing as the incoming packets.
            socket.Send(encoder.GetBytes(JSON.Encode((JSObject)data) + "\t"));
        }
    }
}
