/*
 * Handles events for the battle scene, which draws nothing yet. Releasing Escape goes back to
 * character selection. Button clicks and a released Tab are consumed with no action, and every
 * other event returns unhandled.
 */
using Irrlicht;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;
using Irrlicht.Core;


namespace HallowOnline
{
    class SceneGame_Battle : IEventReceiver
    {
        private GUIAssembly GUI;
        public SceneGame_Battle(object GUIAssem)
        {
            GUI = (GUIAssembly)GUIAssem;
        }
        public void Draw() { }
        /// <summary>
        /// Returning true marks the event as handled; false leaves it to the GUI environment.
        /// </summary>
        public bool OnEvent(Event IEvent)
        {
            if (IEvent.Key == KeyCode.KEY_ESCAPE && IEvent.KeyPressedDown == false)
            {
                GUI.SwitchScene("CHARACTER_SELECTION");
                return true;
            }
            if (IEvent.Type == EventType.GUI_EVENT)
            {
                int id = IEvent.GUIEventCaller.ID;

                switch (IEvent.GUIEventType)
                {
                    case GUIEvent.BUTTON_CLICKED:
                        return true;
                }
            }
            if (IEvent.Type == EventType.KEY_INPUT_EVENT && IEvent.KeyPressedDown == false)
            {
                switch (IEvent.Key)
                {
                    case KeyCode.KEY_TAB:
                        return true;
                }
            }
            return false;
        }

    }
}
