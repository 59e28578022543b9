/*
 * Character selection scene: Draw runs every frame, loading two fonts into GUITable on the first
 * frame after a switch and writing two lines of instructions. OnEvent goes back to the login scene
 * when Escape is released. SwitchScene empties GUITable, so the fonts are fetched again after each
 * switch.
 */
using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;

namespace HallowOnline
{
     class SceneCharacter_Selection : IEventReceiver
    {
         private GUIAssembly GUI;
         public SceneCharacter_Selection(object GUIAssem)
         {
            GUI = (GUIAssembly)GUIAssem;
        }
         public void Draw()
         {
             // The caption is assigned on every frame, not once per scene.
             GUI.device.WindowCaption = "Hallow[Online] Character Selection";

             //Create the needed fonts
             if (!GUI.GUITable.ContainsKey("LogoFont")) GUI.GUITable.Add("LogoFont", GUI.device.GUIEnvironment.GetFont("media\\bigfont.png"));
             if (!GUI.GUITable.ContainsKey("DrawFont")) GUI.GUITable.Add("DrawFont", GUI.device.GUIEnvironment.GetFont("media\\fonthaettenschweiler.bmp"));
             
             //Select the draw font
             IGUIFont myfont = (IGUIFont)GUI.GUITable["DrawFont"];

             //Draw text
             myfont.Draw("This is the character selection screen...", GUI.Pos(20, 20), new Color(255, 0, 0, 0), false, false);
             myfont.Draw("There is nothing to do here yet... but this is where users will select their characters!\nYou can press the ESC key to get back to the login screen.", GUI.Pos(20, 35), new Color(255, 0, 0, 0), false, false);
         }
         public bool OnEvent(Event IEvent)
        {
             //Press the escape key to get back to the login screen
             if (IEvent.Key == KeyCode.KEY_ESCAPE && IEvent.KeyPressedDown == false)
             {
                 System.Console.WriteLine("Switching to login!");
                 // This runs from device.Run on the render thread, outside the per-frame lock;
                 // SwitchScene nulls Scene first, so nothing is drawn while it works.
                 GUI.SwitchScene("LOGIN");
                 return true;
             }
            return false;
         }
            
     }
}
