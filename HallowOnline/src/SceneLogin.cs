/*
 * Login scene: Draw builds the edit boxes and buttons into GUITable and writes labels and status
 * text, while OnEvent handles keys and clicks. The password box shows only mask characters, so the
 * real password is kept in SceneVars["hiddenpass"] and rebuilt on each keystroke. That value, not
 * the box text, is what Login sends. PacketProcessor reads the same GUITable and SceneVars keys
 * when the reply arrives, so the key names used here must match the ones used there.
 */
using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;
using System;

namespace HallowOnline
{
    class SceneLogin : IEventReceiver
    {
        private GUIAssembly GUI;
        public SceneLogin(object GUIAssem)
        {
            GUI = (GUIAssembly)GUIAssem;
        }
        /// <summary>
        /// Runs every frame; each ContainsKey guard limits creation to the first frame after a
        /// scene switch.
        /// </summary>
        public void Draw()
        {
            //Set Window Title
            GUI.device.WindowCaption = "Hallow[Online] Login";

            //Create the needed fonts
            if (!GUI.GUITable.ContainsKey("LogoFont")) GUI.GUITable.Add("LogoFont", GUI.device.GUIEnvironment.GetFont("media\\bigfont.png"));
            if (!GUI.GUITable.ContainsKey("DrawFont")) GUI.GUITable.Add("DrawFont", GUI.device.GUIEnvironment.GetFont("media\\fonthaettenschweiler.bmp"));

            //Create the textboxes and buttons if they dont exist...
            if (!GUI.GUITable.ContainsKey("LoginBox_Username")) GUI.GUITable.Add("LoginBox_Username", GUI.device.GUIEnvironment.AddEditBox("", GUI.Pos(455, 220, 300, 20), true, null, -1));
            // Pos adds x and y to the width and height, so this box spans from 455,248 to 755,268.
            if (!GUI.GUITable.ContainsKey("LoginBox_Password")) GUI.GUITable.Add("LoginBox_Password", GUI.device.GUIEnvironment.AddEditBox("", GUI.Pos(455, 248, 300, 20), true, null, -1));
            if (!GUI.SceneVars.ContainsKey("hiddenpass")) GUI.SceneVars.Add("hiddenpass", "");

            //Create the textboxes and buttons
            if (!GUI.GUITable.ContainsKey("LoginBox_Password")) GUI.GUITable.Add("LoginBox_Password", GUI.device.GUIEnvironment.AddEditBox("", GUI.Pos(455, 248, 300, 20), true, null, -1));

            // IDs 101 and 102 are the values that OnEvent's BUTTON_CLICKED case compares to choose
            // between login and exit.
            if (!GUI.GUITable.ContainsKey("Login_btn")) GUI.GUITable.Add("Login_btn", GUI.device.GUIEnvironment.AddButton(GUI.Pos(400, 275, 175, 20), null, 101, "Login"));
            if (!GUI.GUITable.ContainsKey("Exit_btn")) GUI.GUITable.Add("Exit_btn", GUI.device.GUIEnvironment.AddButton(GUI.Pos(580, 275, 175, 20), null, 102, "Exit"));

            //Select the draw font
            IGUIFont myfont = (IGUIFont)GUI.GUITable["DrawFont"];

            //Draw text
            myfont.Draw("Username:", GUI.Pos(400, 220), new Color(255, 0, 0, 0), false, false);
            myfont.Draw("Password:", GUI.Pos(400, 250), new Color(255, 0, 0, 0), false, false);
            // status is added only when it is missing, so text set by Login or PacketProcessor
            // stays across frames.
            if (!GUI.SceneVars.ContainsKey("status")) GUI.SceneVars.Add("status", "Please type in your user info to login.");
            myfont.Draw(GUI.SceneVars["status"].ToString(), GUI.Pos(400, 300, 1000, 20), new Color(255, 0, 0, 0), false, false);
            // A negative y is measured from the bottom: Pos adds 768, so this line is drawn at y
            // 748.
            myfont.Draw("This is just a simple example of switching scenes and logging in... The login for the test account is username: test and password: test.", GUI.Pos(20, -20), new Color(255, 0, 0, 0), false, false);
        }
         /// <summary>
         /// The GUITable and SceneVars lookups below run for every event and rely on Draw having
         /// created those entries first.
         /// </summary>
         public bool OnEvent(Event IEvent)
        {
            //Press the escape key to skip to the character selection screen
            if (IEvent.Key == KeyCode.KEY_ESCAPE && IEvent.KeyPressedDown == false)
            {
                GUI.SwitchScene("CHARACTER_SELECTION");
                return true;
            }

            //Get button/textbox references
            IGUIElement LoginBox_Username = (IGUIElement)GUI.GUITable["LoginBox_Username"];
            IGUIElement LoginBox_Password = (IGUIElement)GUI.GUITable["LoginBox_Password"];
            IGUIElement Login_Button = (IGUIElement)GUI.GUITable["Login_btn"];

            //Get Hidden Password String
            string hpass = (string)GUI.SceneVars["hiddenpass"];

            //Filter textboxes
            if (IEvent.Type == EventType.KEY_INPUT_EVENT && GUI.device.GUIEnvironment.HasFocus(LoginBox_Password) && IEvent.KeyPressedDown == false)
            {
                // A non-empty filtered character is handled as typed text; an empty result falls
                // through to the Delete and Backspace handling below.
                string fChar = Commons.Filters.ChatTXT(IEvent.KeyCharacter.ToString());
                if (fChar != "")
                {
                    // hpass is cut to the box length, the new character is appended, and then
                    // hpass is cut again. Example: hpass "ab" with a three-character box gives
                    // "abc", which is kept (3 ≤ 3). With a two-character box, the second cut would
                    // drop the new character.
                    if (LoginBox_Password.Text.Length < hpass.Length)
                        hpass = hpass.Remove(LoginBox_Password.Text.Length, hpass.Length - LoginBox_Password.Text.Length);
                   
                    hpass = hpass + fChar;
                   
                    if (LoginBox_Password.Text.Length < hpass.Length)
                        hpass = hpass.Remove(LoginBox_Password.Text.Length, hpass.Length - LoginBox_Password.Text.Length);

                    GUI.SceneVars["hiddenpass"] = hpass;
                    // The box is re-masked from its own current text, not from hpass.
                    LoginBox_Password.Text = Commons.Filters.Mask(LoginBox_Password.Text, "*");
                    return true;
                }
                else
                {
                    if (IEvent.Key == KeyCode.KEY_DELETE)
                    {
                        // Delete redraws the box from hpass and leaves hpass itself unchanged.
                        LoginBox_Password.Text = Commons.Filters.Mask(hpass, "*");
                    }
                    else if (IEvent.Key == KeyCode.KEY_BACK)
                    {
                        // Backspace drops one character from hpass and one from the box, then cuts
                        // hpass to the box length. Example: hpass "abc" with a three-character box
                        // ends as "ab" with two characters.
                        if (hpass.Length > 0) hpass = hpass.Remove(hpass.Length - 1, 1);
                        if (LoginBox_Password.Text.Length > 0) LoginBox_Password.Text = LoginBox_Password.Text.Remove(LoginBox_Password.Text.Length - 1, 1);

                        if (LoginBox_Password.Text.Length < hpass.Length)
                            hpass = hpass.Remove(LoginBox_Password.Text.Length, hpass.Length - LoginBox_Password.Text.Length);

                        GUI.SceneVars["hiddenpass"] = hpass;
                        return true;
                    }
                }
            }


            //Button Logic
            if (IEvent.Type == EventType.GUI_EVENT)
            {
                int id = IEvent.GUIEventCaller.ID;

                switch (IEvent.GUIEventType)
                {
                    case GUIEvent.BUTTON_CLICKED:
                        // Any button click returns true, including clicks whose id is neither 101
                        // nor 102.
                        if (id == 101)
                        {
                            PacketProcessor.Login(LoginBox_Username.Text, hpass);
                        }
                        else if (id == 102)
                        {
                            // Exit closes the Irrlicht device and sets GUI.device to null.
                            GUI.Exit();
                        }
                        return true;
                }
            }
            if (IEvent.Type == EventType.KEY_INPUT_EVENT && IEvent.KeyPressedDown == false)
            {
                switch (IEvent.Key)
                {
                    case KeyCode.KEY_TAB:
                        //Focus between the username and password edit boxes
                        if (GUI.device.GUIEnvironment.HasFocus(LoginBox_Username))
                        {
                            GUI.device.GUIEnvironment.SetFocus(LoginBox_Password);
                        }
                        else if (GUI.device.GUIEnvironment.HasFocus(LoginBox_Password))
                        {
                            GUI.device.GUIEnvironment.SetFocus(LoginBox_Username);
                        }
                        else
                        {
                            GUI.device.GUIEnvironment.SetFocus(LoginBox_Username);
                        }
                        // Both boxes are refiltered after each Tab; for the password box, this
                        // filters the mask text, not hpass.
                        LoginBox_Username.Text = Commons.Filters.ChatTXT(LoginBox_Username.Text);
                        LoginBox_Password.Text = Commons.Filters.ChatTXT(LoginBox_Password.Text);
                        return true;
                    case KeyCode.KEY_RETURN:
                        //Login
                        if (GUI.device.GUIEnvironment.HasFocus(LoginBox_Username) || GUI.device.GUIEnvironment.HasFocus(LoginBox_Password))
                        {
                            PacketProcessor.Login(LoginBox_Username.Text, hpass);
                        }
                        return true;
                }
            }
            return false;
         }
            
     }
}
