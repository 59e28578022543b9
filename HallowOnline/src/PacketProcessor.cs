/*
 * Sends the login request and handles the server's replies. Login connects through
 * SocketConnection if needed, then wraps the filtered username and password as {CMD: "LOGIN", VAL:
 * {username, password}} and sends it as JSON. Replies decoded on the socket thread reach
 * PacketProcess. Under the GUI's lock, it clears the login boxes and, on a "true" reply, switches
 * to character selection. GUI must be set before either method is called.
 */
using System;
using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;
using Microsoft.JScript;

namespace HallowOnline
{
    class PacketProcessor
    {
        public static HallowJS JSON = new HallowJS();
        public static GUIAssembly GUI;

        [MTAThread]
        public static void PacketProcess(string CMD, object VAL)
        {
            IGUIElement LoginBox_Username;
            IGUIElement LoginBox_Password;
            IGUIElement Login_Button;

            // Locks the GUI as its render loop does, so the scene does not change during a frame.
            lock (GUI)
            {
                // Only LOGIN_RET is handled; any other command is ignored.
                switch (CMD)
                {
                    case "LOGIN_RET":
                        // These lookups need the login scene to be current and drawn at least
                        // once, because SceneLogin.Draw is what adds these keys to GUITable.
                        LoginBox_Username = (IGUIElement)GUI.GUITable["LoginBox_Username"];
                        LoginBox_Password = (IGUIElement)GUI.GUITable["LoginBox_Password"];
                        Login_Button = (IGUIElement)GUI.GUITable["Login_btn"];

                        LoginBox_Username.Text = "";
                        LoginBox_Password.Text = "";
                        // hiddenpass holds the real password behind the masked box, so it is
                        // cleared together with the boxes.
                        GUI.SceneVars["hiddenpass"] = "";

                        // Success also needs the status key, which SceneLogin.Draw adds, so a
                        // "true" reply before the login screen has drawn is reported as a failure.
                        if ((string)VAL == "true" && GUI.SceneVars.ContainsKey("status"))
                        {
                            GUI.SceneVars["status"] = "You've been successfully logged in!";
                            // SwitchScene clears SceneVars, so the status text set just above is
                            // dropped rather than carried into the next scene.
                            GUI.SwitchScene("CHARACTER_SELECTION");
                        }
                        else
                        {
                            GUI.SceneVars["status"] = "We failed to log you in with the information you gave us.";
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Each status update is guarded because SceneVars only holds status once the login scene
        /// has drawn.
        /// </summary>
        public static void Login(string username, string password)
        {

            //Update status
            if (GUI.SceneVars.ContainsKey("status")) GUI.SceneVars["status"] = "Processing login...";

            //Connect to the server if we arn't connected to it already
            if (SocketConnection.Connected == false)
            {
                SocketConnection.Start();
                // Start connects synchronously and sets Connected, so the flag can be checked
                // right after the call.
                if (SocketConnection.Connected == false)
                {
                    if (GUI.SceneVars.ContainsKey("status")) GUI.SceneVars["status"] = "Failed to connect to server...";
                    return;
                }
            }

            //Create the JSON encoded login packet
            JSObject dPack = new JSObject();
            JSObject dData = new JSObject();

            //Set the vars...
            dData["username"] = Commons.Filters.ChatTXT(username);
            // The password passed in is the scene's hiddenpass, not the masked box text; both
            // fields go through ChatTXT before packing.
            dData["password"] = Commons.Filters.ChatTXT(password);

            //Pack it into the data packet
            dPack["CMD"] = "LOGIN";
            dPack["VAL"] = dData;

            //Send the packet off!
            SendPacket(dPack);
        }
        public static void SendPacket(object data)
        {
             // SocketSend turns any tabs into spaces and appends the tab that ends each message on
             // the wire.
             SocketConnection.SocketSend(JSON.Encode((JSObject)data));
        }
    }
}
