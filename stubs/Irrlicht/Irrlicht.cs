// Stand-in for the Irrlicht 3D engine's .NET binding, which no package registry serves and whose
// Direct3D window these machines can't open. It holds only the members the client calls, draws no
// 3D scene, and runs the client from a terminal: each line of standard input is one input (see
// IrrlichtDevice.Deliver), and each frame that differs from the last one printed is printed as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Irrlicht.Core;
using Irrlicht.GUI;
using Irrlicht.Scene;
using Irrlicht.Video;

namespace Irrlicht
{
    public interface IEventReceiver
    {
        bool OnEvent(Event IEvent);
    }

    public enum EventType { GUI_EVENT, KEY_INPUT_EVENT }

    public enum KeyCode { KEY_BACK = 0x08, KEY_TAB = 0x09, KEY_RETURN = 0x0D, KEY_ESCAPE = 0x1B, KEY_DELETE = 0x2E }

    public class Event
    {
        public EventType Type { get; set; }
        public KeyCode Key { get; set; }
        public bool KeyPressedDown { get; set; }
        public char KeyCharacter { get; set; }
        public IGUIElement GUIEventCaller { get; set; }
        public GUIEvent GUIEventType { get; set; }
    }

    public class ICursorControl
    {
        public bool Visible { get; set; }
    }

    public class IrrlichtDevice
    {
        private static readonly Dictionary<string, KeyCode> NamedKeys = new Dictionary<string, KeyCode>
        {
            { "[TAB]", KeyCode.KEY_TAB }, { "[ENTER]", KeyCode.KEY_RETURN }, { "[ESC]", KeyCode.KEY_ESCAPE },
            { "[BACK]", KeyCode.KEY_BACK }, { "[DEL]", KeyCode.KEY_DELETE }
        };

        private readonly ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        private volatile bool closed;
        private int runs;

        public string WindowCaption { get; set; }
        public bool WindowActive { get { return true; } }
        public IEventReceiver EventReceiver { get; set; }
        public ICursorControl CursorControl { get; } = new ICursorControl();
        public ISceneManager SceneManager { get; } = new ISceneManager();
        public IVideoDriver VideoDriver { get; }
        public IGUIEnvironment GUIEnvironment { get; }

        public IrrlichtDevice(DriverType type, Dimension2D size, int bits, bool fullscreen, bool stencilbuffer, bool vsync)
        {
            VideoDriver = new IVideoDriver(this);
            GUIEnvironment = new IGUIEnvironment(VideoDriver);
            TextReader reader = Console.In;
            Thread inputThread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null) input.Enqueue(line);
            });
            inputThread.IsBackground = true;
            inputThread.Start();
        }

        /// <summary>
        /// Waits out a frame, then from the second frame on delivers one line of input. False once
        /// CloseDevice was called, also by the events just delivered.
        /// </summary>
        public bool Run()
        {
            if (closed) return false;
            Thread.Sleep(15);
            if (++runs > 1 && input.TryDequeue(out string line)) Deliver(line);
            return !closed;
        }

        public void CloseDevice()
        {
            closed = true;
        }

        /// <summary>
        /// [TAB], [ENTER], [ESC], [BACK] and [DEL] press that key; [CLICK n] clicks the element whose ID
        /// is n; any other line types its characters.
        /// </summary>
        private void Deliver(string line)
        {
            if (NamedKeys.TryGetValue(line, out KeyCode key))
            {
                Press(key, key == KeyCode.KEY_DELETE ? '\x7f' : (char)key);
            }
            else if (line.StartsWith("[CLICK ") && line.EndsWith("]"))
            {
                IGUIElement caller = GUIEnvironment.Find(line.Substring(7, line.Length - 8).Trim());
                if (caller != null) Dispatch(new Event { Type = EventType.GUI_EVENT, GUIEventType = GUIEvent.BUTTON_CLICKED, GUIEventCaller = caller });
            }
            else
            {
                foreach (char c in line) Press(char.IsLetterOrDigit(c) ? (KeyCode)char.ToUpperInvariant(c) : 0, c);
            }
        }

        private void Press(KeyCode key, char character)
        {
            Dispatch(new Event { Type = EventType.KEY_INPUT_EVENT, Key = key, KeyCharacter = character, KeyPressedDown = true });
            Dispatch(new Event { Type = EventType.KEY_INPUT_EVENT, Key = key, KeyCharacter = character, KeyPressedDown = false });
        }

        /// <summary>
        /// The receiver sees each event first; a key-down it leaves unhandled types a printable
        /// character into the focused edit box.
        /// </summary>
        private void Dispatch(Event IEvent)
        {
            if (closed || (EventReceiver != null && EventReceiver.OnEvent(IEvent))) return;
            if (IEvent.Type == EventType.KEY_INPUT_EVENT && IEvent.KeyPressedDown && IEvent.KeyCharacter >= ' ' && IEvent.KeyCharacter <= '~')
            {
                GUIEnvironment.Type(IEvent.KeyCharacter);
            }
        }
    }
}

namespace Irrlicht.Core
{
    public struct Dimension2D
    {
        public Dimension2D(int width, int height) { }
    }

    // Positions are taken but not laid out: the stand-in prints what is drawn in drawing order.
    public struct Rect
    {
        public Rect(int x, int y, int x2, int y2) { }
    }

    public struct Position2D
    {
        public Position2D(int x, int y) { }
    }
}

namespace Irrlicht.Video
{
    public enum DriverType { DIRECT3D9 }

    public struct Color
    {
        public Color(int a, int r, int g, int b) { }
    }

    public class IVideoDriver
    {
        private readonly IrrlichtDevice device;
        private readonly StringBuilder frame = new StringBuilder();
        private string lastPrinted;
        private int frames;
        private DateTime second = DateTime.UtcNow;

        public int FPS { get; private set; }

        internal IVideoDriver(IrrlichtDevice device)
        {
            this.device = device;
        }

        public void BeginScene(bool backBuffer, bool zBuffer, Color color)
        {
            frame.Clear();
        }

        internal void Add(string line)
        {
            frame.Append(line).Append('\n');
        }

        /// <summary>
        /// Prints the frame, under its caption, when it differs from the last one printed.
        /// </summary>
        public void EndScene()
        {
            string text = "=== " + device.WindowCaption + " ===\n" + frame;
            if (text != lastPrinted) Console.Write(text);
            lastPrinted = text;
            frames++;
            if (DateTime.UtcNow - second >= TimeSpan.FromSeconds(1))
            {
                FPS = frames;
                frames = 0;
                second = DateTime.UtcNow;
            }
        }
    }
}

namespace Irrlicht.Scene
{
    public class ISceneNode
    {
    }

    // The stand-in has no 3D scene to draw.
    public class ISceneManager
    {
        public ISceneNode AddEmptySceneNode(ISceneNode parent, int id)
        {
            return new ISceneNode();
        }

        public void DrawAll()
        {
        }

        public void Clear()
        {
        }
    }
}

namespace Irrlicht.GUI
{
    public enum GUIEvent { BUTTON_CLICKED }

    public class IGUIFont
    {
        private readonly IVideoDriver driver;

        internal IGUIFont(IVideoDriver driver)
        {
            this.driver = driver;
        }

        public void Draw(string text, Rect position, Color color, bool hcenter, bool vcenter)
        {
            driver.Add(text);
        }
    }

    public class IGUISkin
    {
        public IGUIFont Font { get; set; }
    }

    public class IGUIElement
    {
        internal IGUIEnvironment Environment;
        internal bool EditBox;

        public string Text { get; set; }
        public int ID { get; set; }

        public void Remove()
        {
            Environment.Remove(this);
        }
    }

    /// <summary>
    /// The element list is locked, as scenes are switched from the socket thread during a frame.
    /// </summary>
    public class IGUIEnvironment
    {
        private readonly IVideoDriver driver;
        private readonly List<IGUIElement> elements = new List<IGUIElement>();
        private IGUIElement focus;

        public IGUISkin Skin { get; } = new IGUISkin();

        internal IGUIEnvironment(IVideoDriver driver)
        {
            this.driver = driver;
        }

        /// <summary>
        /// Null for a file that isn't there; the path's backslashes are read as separators.
        /// </summary>
        public IGUIFont GetFont(string filename)
        {
            return File.Exists(filename.Replace('\\', Path.DirectorySeparatorChar)) ? new IGUIFont(driver) : null;
        }

        public IGUIElement AddEditBox(string text, Rect rectangle, bool border, IGUIElement parent, int id)
        {
            return Add(new IGUIElement { Text = text, ID = id, EditBox = true });
        }

        public IGUIElement AddButton(Rect rectangle, IGUIElement parent, int id, string text)
        {
            return Add(new IGUIElement { Text = text, ID = id });
        }

        private IGUIElement Add(IGUIElement element)
        {
            element.Environment = this;
            lock (elements) elements.Add(element);
            return element;
        }

        internal void Remove(IGUIElement element)
        {
            lock (elements) elements.Remove(element);
        }

        internal IGUIElement Find(string id)
        {
            lock (elements) return elements.Find(element => element.ID.ToString() == id);
        }

        internal void Type(char character)
        {
            IGUIElement focused = focus;
            if (focused != null && focused.EditBox) focused.Text += character;
        }

        public bool HasFocus(IGUIElement element)
        {
            return focus == element;
        }

        public void SetFocus(IGUIElement element)
        {
            focus = element;
        }

        public void RemoveFocus(IGUIElement element)
        {
            if (focus == element) focus = null;
        }

        /// <summary>
        /// Adds each element to the frame: an edit box's text, marked with * when focused, and a
        /// button's ID and text.
        /// </summary>
        public void DrawAll()
        {
            IGUIElement[] shown;
            lock (elements) shown = elements.ToArray();
            foreach (IGUIElement element in shown)
            {
                if (element.EditBox) driver.Add((focus == element ? "*" : " ") + "[" + element.Text + "]");
                else driver.Add("<" + element.ID + " " + element.Text + ">");
            }
        }
    }
}
