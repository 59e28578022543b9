/*
 * Starts the client: prints a banner to the console, builds the GUI, and then hands that GUI to
 * PacketProcessor so that incoming packets can act on its scenes. Main then returns, but the
 * render thread that GUIAssembly started keeps the process running, since it is a foreground
 * thread.
 */
using System;

using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;


namespace HallowOnline
{
    class Init
    {
        public static GUIAssembly AssembledGUI;
        public static HallowJS JSON = new HallowJS();
        public static string blar = "asf asf YAY! I WENT TO A FEST!";

        [MTAThread]
        public static void Main()
        {
            System.Console.WriteLine("*============================================================*");
            System.Console.WriteLine("| Hallow[Online] Client 2.0.0                                |");
            System.Console.WriteLine("*============================================================*");
            System.Console.WriteLine("Created By: Jordan Smith 2008");
            System.Console.WriteLine("http://project.example/");
            System.Console.WriteLine("");
            System.Console.WriteLine("Launching 3D environment...");

            // The constructor returns at once, because the window and render loop run on the
            // thread it starts.
            AssembledGUI = new GUIAssembly();

            //Send reference of the GUI to PacketProcessor, so it can control the GUI components
            PacketProcessor.GUI = AssembledGUI;

        }
    }
}
