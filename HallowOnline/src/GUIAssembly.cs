using System;
using System.Threading;
using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;
using System.Collections;

namespace HallowOnline
{
    /// <summary>
    /// Owns the Irrlicht device and the current scene. SceneOBJ must always match Scene, because
    /// the render loop casts SceneOBJ by the Scene name.
    /// </summary>
    class GUIAssembly
    {
        public Thread UIthread;
        public object SceneOBJ = null;
        public ISceneNode node = null;
        public IrrlichtDevice device = null;
        public bool device_ready = false;
        public Hashtable SceneVars = new Hashtable();
        public Hashtable GUITable = new Hashtable();
        public string Scene = "LOGIN";

        public GUIAssembly()
        {
            // The login scene is created before the UI thread starts so the device gets its event
            // receiver as soon as it exists.
            SceneOBJ = new SceneLogin(this);

            UIthread = new Thread(BootGUI);
            UIthread.Start();
        }

        [STAThread]
        public void BootGUI()
        {
           
            //Create the device
             device = new IrrlichtDevice(
                           DriverType.DIRECT3D9,
                           new Dimension2D(1024, 768), 32, true, true, true);
            // The device is fullscreen at 1024x768, and Pos/Pos2D wrap negative coordinates with
            // these same numbers.
            device.WindowCaption = "Hallow[Online] Loading...";

            //Scene graph
            node = device.SceneManager.AddEmptySceneNode(null, -1);

            //Cursor
            device.CursorControl.Visible = true;
            
            //Event reciever
            device.EventReceiver = (IEventReceiver)SceneOBJ;

            //Setting the GUI font
            device.GUIEnvironment.Skin.Font = device.GUIEnvironment.GetFont("media\\fontcourier.bmp");
            
            //Loop
            int lastFPS = 0;
            while(device.Run())
            {
                // Set once the device is running. Nothing here ever resets it after the loop ends.
                device_ready = true;
                // Packets are handled on the socket thread under this same lock, so a scene switch
                // never happens in the middle of a frame.
                lock (this)
                {
                    // While Scene is null, SwitchScene is in progress, so drawing is skipped to avoid
                    // casting a half-swapped SceneOBJ.
                    if (device.WindowActive && Scene != null)
                    {
                        device.VideoDriver.BeginScene(true, true, new Color(255, 255, 255, 255));
                        device.SceneManager.DrawAll();

                        //Scene specific operations here; normally they would be transported over to their own file
                        switch(Scene)
                        {
                            case "LOGIN":
                                ((SceneLogin)SceneOBJ).Draw();
                                break;
                            case "CHARACTER_SELECTION":
                                ((SceneCharacter_Selection)SceneOBJ).Draw();
                                break;
                            case "CHARACTER_NEW":
                                ((SceneCharacter_New)SceneOBJ).Draw();
                                break;
                            case "GAME_MAP":
                                ((SceneGame_Map)SceneOBJ).Draw();
                                break;
                            case "GAME_BATTLE":
                                ((SceneGame_Battle)SceneOBJ).Draw();
                                break;
                        }
                        device.GUIEnvironment.DrawAll();

                        device.VideoDriver.EndScene();
                        // The FPS is tracked but not shown anywhere.
                        if (lastFPS != device.VideoDriver.FPS)
                        {
                            lastFPS = device.VideoDriver.FPS;
                        }
                    }
                }
            }
            //Disconnect
            SocketConnection.Disconnect();
        }
        /// <summary>
        /// Runs on whichever thread raised the event or packet. The render loop pauses because
        /// Scene is set to null first, and resumes only when the new name is assigned at the end;
        /// a packet's switch also holds the lock that the render loop takes for each frame.
        /// </summary>
        public void SwitchScene(string nscene)
        {
            //No longer draw anything...
            Scene = null;

            //Remove any GUI stuff...
            foreach (DictionaryEntry GUIRef in GUITable)
            {
                //If the object is an IGUIElement, for example IGUIEdit or IGUIButton
                //and such, then remove them
                if (GUITable[GUIRef.Key] is IGUIElement)
                {
                    //...get the reference
                    IGUIElement GUIElem = (IGUIElement)GUITable[GUIRef.Key];

                    //...if it has focus, then take away the focus
                    if (device.GUIEnvironment.HasFocus(GUIElem))
                    {
                        // Focus is removed before Remove so the environment does not keep a
                        // reference to an element that has been removed.
                        device.GUIEnvironment.RemoveFocus(GUIElem);
                    }

                    //...remove the element
                    GUIElem.Remove();
                }
            }

            //Switch to the next scene...
            //Tell the OBJ about it...
            switch (nscene)
            {
                // An unknown name keeps the old SceneOBJ but sets Scene to the new name. The
                // render switch then matches nothing and draws only the 3D and GUI layers.
                case "LOGIN":
                    SceneOBJ = new SceneLogin(this);
                    break;
                case "CHARACTER_SELECTION":
                    SceneOBJ = new SceneCharacter_Selection(this);
                    break;
                case "CHARACTER_NEW":
                    SceneOBJ = new SceneCharacter_New(this);
                    break;
                case "GAME_MAP":
                    SceneOBJ = new SceneGame_Map(this);
                    break;
                case "GAME_BATTLE":
                    SceneOBJ = new SceneGame_Battle(this);
                    break;
            }
            device.EventReceiver = (IEventReceiver)SceneOBJ;

            //Remove the 3D stuff
            device.SceneManager.Clear();

            //Remove all tables
            SceneVars.Clear();
            // Clearing the tables forces the next scene's Draw to recreate its fonts and elements
            // from scratch.
            GUITable.Clear();

            //Switch to the scene
            Scene = nscene;
        }

        //Helps position elements better...
        public Rect Pos(int x, int y)
        {
            // Negative values count from the far edge. For example, y = -20 becomes 748, which is
            // 20 pixels from the bottom.
            if (x < 0) x += 1024;
            if (y < 0) y += 768;
            
            // This is a 1x1 rectangle. Font.Draw with clipping off lets the text extend past it.
            return new Rect(x, y, x + 1, y + 1);
        }
        public Rect Pos(int x, int y, int width, int height)
        {
            if (x < 0) x += 1024;
            if (y < 0) y += 768;
            // Width and height become right/bottom edges. For example, Pos(455, 220, 300, 20)
            // gives Rect(455, 220, 755, 240).
            width += x;
            height += y;

            return new Rect(x, y, width, height);
        }
        public Position2D Pos2D(int x, int y)
        {
            if (x < 0) x += 1024;
            if (y < 0) y += 768;
            return new Position2D(x, y);
        }
        public void Exit()
        {
            if (device != null)
            {
                System.Console.WriteLine("GUI Terminating...");
                // Closing the device makes device.Run return false, so BootGUI leaves its loop and
                // disconnects.
                device.CloseDevice();
                device = null;
                System.Console.WriteLine("GUI Terminated successfully!");
            }
        }
    }
}
