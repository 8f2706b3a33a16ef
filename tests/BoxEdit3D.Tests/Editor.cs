using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Box, the gizmos and the stand-in's keyboard and mouse keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoxEdit3D.Tests
{
    /// <summary>
    /// The editor as BoxEdit3D joins it (a Scene handed to a UserInput, resources loaded from the
    /// real Content folder), driven frame by frame through the stand-in's keyboard and mouse state.
    /// The viewport is 1280x1024, so with the camera at its start a double-click at (640, 800)
    /// lands on the floor at (0, 0, 3.562) and the X handle of a box there is at (832, 800).
    /// </summary>
    class Editor
    {
        public readonly GraphicsDeviceManager Graphics = LoadedGraphics();
        public readonly Scene Scene = new Scene();
        public readonly UserInput Input;
        public bool ExitCalled = false;

        public Editor()
        {
            Keyboard.m_keysDown.Clear();
            Mouse.m_state = new MouseState();
            Input = new UserInput(Graphics, Scene, () => ExitCalled = true);
        }

        public static GraphicsDeviceManager LoadedGraphics()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(new Game());
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 1024;
            ContentManager content = new ContentManager { RootDirectory = "Content" };
            Box.loadResources(graphics, content);
            TranslationGizmo.loadResources(content);
            RotationGizmo.loadResources(content);
            ScaleGizmo.loadResources(content);
            return graphics;
        }

        /// <summary>One Update with exactly these keys held.</summary>
        public void Frame(params Keys[] keys)
        {
            Keyboard.m_keysDown.Clear();
            Keyboard.m_keysDown.UnionWith(keys);
            Input.Update(new GameTime());
        }

        /// <summary>Keys pressed together for one frame, then released.</summary>
        public void Press(params Keys[] keys)
        {
            Frame(keys);
            Frame();
        }

        public void MouseDown(int x, int y)
        {
            Mouse.SetPosition(x, y);
            Mouse.m_state.LeftButton = ButtonState.Pressed;
            Frame();
        }

        public void MouseUp()
        {
            Mouse.m_state.LeftButton = ButtonState.Released;
            Frame();
        }

        public void Click(int x, int y)
        {
            MouseDown(x, y);
            MouseUp();
        }

        public void DoubleClick(int x, int y)
        {
            Click(x, y);
            Click(x, y);
        }

        public void Drag(int fromX, int fromY, int toX, int toY)
        {
            MouseDown(fromX, fromY);
            Mouse.SetPosition(toX, toY);
            Frame();
            MouseUp();
        }

        /// <summary>A new editor with one box, made by a double-click, at (0, 0, 3.562).</summary>
        public static Editor WithBox()
        {
            Editor editor = new Editor();
            editor.DoubleClick(640, 800);
            return editor;
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 3);
            Assert.Equal(expected.Y, actual.Y, 3);
            Assert.Equal(expected.Z, actual.Z, 3);
        }
    }
}
