// A stand-in for the XNA Framework's keyboard and mouse: the state comes from the key and mouse
// events of the game's Windows Forms window.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The Windows virtual-key codes of the keys BoxEdit3D reads.</summary>
    public enum Keys
    {
        Space = 32, Escape = 27, Delete = 46,
        D1 = 49, D2 = 50, D3 = 51, D4 = 52,
        A = 65, D = 68, K = 75, L = 76, N = 78, R = 82, S = 83, T = 84, W = 87, Y = 89, Z = 90,
        LeftShift = 160, LeftControl = 162,
    }

    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
        private HashSet<Keys> m_keysDown;

        internal KeyboardState(HashSet<Keys> keysDown)
        {
            m_keysDown = keysDown;
        }

        public bool IsKeyDown(Keys key)
        {
            return m_keysDown.Contains(key);
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    public static class Keyboard
    {
        /// <summary>The keys held in the window now, as its events tell.</summary>
        internal static readonly HashSet<Keys> m_keysDown = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            return new KeyboardState(new HashSet<Keys>(m_keysDown));
        }

        internal static void attach(Form window)
        {
            window.KeyDown += (sender, e) => m_keysDown.Add(toKey(e.KeyCode));
            window.KeyUp += (sender, e) => m_keysDown.Remove(toKey(e.KeyCode));
            // A key released while another window (a file dialog) has the focus sends no KeyUp here.
            window.LostFocus += (sender, e) => m_keysDown.Clear();
        }

        private static Keys toKey(System.Windows.Forms.Keys key)
        {
            if (key == System.Windows.Forms.Keys.ShiftKey)
                return Keys.LeftShift;
            if (key == System.Windows.Forms.Keys.ControlKey)
                return Keys.LeftControl;
            return (Keys)key;
        }
    }

    public struct MouseState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public ButtonState LeftButton { get; internal set; }
        public ButtonState RightButton { get; internal set; }
    }

    public static class Mouse
    {
        /// <summary>The position in client pixels and the buttons, as the window's events tell.</summary>
        internal static MouseState m_state;
        private static Control m_window;

        public static MouseState GetState()
        {
            return m_state;
        }

        public static void SetPosition(int x, int y)
        {
            m_state.X = x;
            m_state.Y = y;
            if (m_window != null)
                Cursor.Position = m_window.PointToScreen(new Point(x, y));
        }

        /// <summary>Takes the state from the window's events; null detaches.</summary>
        internal static void attach(Form window)
        {
            m_window = window;
            if (window == null)
                return;
            window.MouseMove += (sender, e) => take(e, null);
            window.MouseDown += (sender, e) => take(e, ButtonState.Pressed);
            window.MouseUp += (sender, e) => take(e, ButtonState.Released);
        }

        private static void take(MouseEventArgs e, ButtonState? buttonState)
        {
            m_state.X = e.X;
            m_state.Y = e.Y;
            if (buttonState.HasValue && e.Button == MouseButtons.Left)
                m_state.LeftButton = buttonState.Value;
            else if (buttonState.HasValue && e.Button == MouseButtons.Right)
                m_state.RightButton = buttonState.Value;
        }
    }
}
