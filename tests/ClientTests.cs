using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HallowOnline;
using Irrlicht.GUI;
using Xunit;

namespace HallowTests
{
    public class ClientTests
    {
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private GUIAssembly GUI;

        /// <summary>
        /// Standard input for the engine stand-in: each line waits until the test types it.
        /// </summary>
        private class Keyboard : TextReader
        {
            private readonly BlockingCollection<string> lines;

            public Keyboard(BlockingCollection<string> lines)
            {
                this.lines = lines;
            }

            public override string ReadLine()
            {
                return lines.Take();
            }
        }

        private void Start()
        {
            ServerTests.StartServer();
            // Must come before Init.Main. The device's constructor hands Console.In to its input
            // thread, so setting it later would leave the client reading the real console.
            Console.SetIn(new Keyboard(lines));
            Init.Main();
            GUI = Init.AssembledGUI;
            Until(() => GUI.GUITable.ContainsKey("Exit_btn"));
        }

        private void Type(params string[] input)
        {
            foreach (string line in input) lines.Add(line);
        }

        private static void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000) Thread.Sleep(10);
            // Polls every 10 ms for up to 10 s, then asserts once more, so a state that is never
            // reached fails the test instead of hanging it.
            Assert.True(condition());
        }

        /// <summary>
        /// The Exit button closes the device, ends the render loop and closes the connection.
        /// </summary>
        private void Exit()
        {
            Type("[CLICK 102]");
            Assert.True(GUI.UIthread.Join(10000));
            Assert.Null(GUI.device);
            Until(() => !SocketConnection.Connected);
        }

        private string Text(string element)
        {
            return ((IGUIElement)GUI.GUITable[element]).Text;
        }

        [Fact]
        public void LoginThroughTheServer()
        {
            Start();
            // Two tabs reach the password box (see PasswordIsMasked). [ENTER] submits a wrong
            // password, after which the password box must be empty.
            Type("[TAB]", "test", "[TAB]", "wrong", "[ENTER]");
            Until(() => (string)GUI.SceneVars["status"] == "We failed to log you in with the information you gave us.");
            Assert.Equal("", Text("LoginBox_Password"));

            Type("[TAB]", "test", "[TAB]", "test", "[CLICK 101]");
            Until(() => GUI.Scene == "CHARACTER_SELECTION");
            Assert.True(SocketConnection.Connected);

            Type("[ESC]");
            Until(() => GUI.GUITable.ContainsKey("Exit_btn"));
            Exit();
        }

        [Fact]
        public void ReplySplitAcrossReadsIsJoined()
        {
            Start();
            // A loopback listener on a port the system picks plays the server. The client's static
            // socket, its Connected flag and its read loop are pointed at it directly.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SocketConnection.tcpClient = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            SocketConnection.Connected = true;
            new Thread(SocketConnection.ProcessSocketData).Start();
            using (Socket server = listener.AcceptSocket())
            {
                server.Send(Encoding.ASCII.GetBytes("{\"CMD\":\"LOGIN_RET\","));
                // The pause lets the client read the first half on its own. The scene changes only
                // if the client joins both halves up to the tab.
                Thread.Sleep(200);
                server.Send(Encoding.ASCII.GetBytes("\"VAL\":true}\t"));
                Until(() => GUI.Scene == "CHARACTER_SELECTION");
                Assert.True(SocketConnection.Connected);
            }
            listener.Stop();
            Type("[ESC]");
            Until(() => GUI.GUITable.ContainsKey("Exit_btn"));
            Exit();
        }

        [Fact]
        public void PasswordIsMasked()
        {
            Start();
            Type("[TAB]", "[TAB]", "abc");
            Until(() => (string)GUI.SceneVars["hiddenpass"] == "abc");
            // The typed text is held in hiddenpass, while the box shows one * per character.
            Assert.Equal("***", Text("LoginBox_Password"));
            Assert.Equal("", Text("LoginBox_Username"));

            Type("[BACK]");
            Until(() => (string)GUI.SceneVars["hiddenpass"] == "ab");
            Assert.Equal("**", Text("LoginBox_Password"));
            Exit();
        }

        [Fact]
        public void EscapeSwitchesScenes()
        {
            Start();
            Type("[ESC]");
            Until(() => GUI.Scene == "CHARACTER_SELECTION" && GUI.GUITable.ContainsKey("DrawFont"));
            Type("[ESC]");
            Until(() => GUI.Scene == "LOGIN" && GUI.GUITable.ContainsKey("Exit_btn"));

            foreach (string scene in new[] { "CHARACTER_NEW", "GAME_MAP", "GAME_BATTLE" })
            {
                // SwitchScene updates Scene before it returns. From each of these scenes, ESC
                // leads to character selection.
                GUI.SwitchScene(scene);
                Assert.Equal(scene, GUI.Scene);
                Type("[ESC]");
                Until(() => GUI.Scene == "CHARACTER_SELECTION" && GUI.GUITable.ContainsKey("DrawFont"));
            }
            Type("[ESC]");
            Until(() => GUI.GUITable.ContainsKey("Exit_btn"));
            Exit();
        }
    }
}
