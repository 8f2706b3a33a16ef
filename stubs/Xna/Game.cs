// A stand-in for the XNA Framework's game loop: a real Windows Forms window, with Update and Draw
// called on a timer about 60 times a second.
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Empty in this stub, unlike XNA's GameTime, which carries total and elapsed time; Run hands
    /// one instance to every Update and Draw.
    /// </summary>
    public class GameTime { }

    public class GameWindow
    {
        private Form m_form;
        private GraphicsDeviceManager m_graphics;
        private bool m_allowUserResizing = false;

        internal GameWindow(Form form, GraphicsDeviceManager graphics)
        {
            m_form = form;
            m_graphics = graphics;
            m_form.ClientSizeChanged += (sender, e) => ClientSizeChanged?.Invoke(this, e);
            updateStyle();
        }

        public event EventHandler ClientSizeChanged;

        public bool AllowUserResizing
        {
            get { return m_allowUserResizing; }
            set { m_allowUserResizing = value; updateStyle(); }
        }

        /// <summary>Full screen is a maximised window without borders.</summary>
        internal void updateStyle()
        {
            m_form.FormBorderStyle = m_graphics.IsFullScreen ? FormBorderStyle.None
                : m_allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            m_form.MaximizeBox = m_allowUserResizing;
            m_form.WindowState = m_graphics.IsFullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }
    }

    public class GraphicsDeviceManager
    {
        private Game m_game;

        public GraphicsDeviceManager(Game game)
        {
            m_game = game;
            game.m_graphicsDeviceManager = this;
            GraphicsDevice = new GraphicsDevice(this);
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public GraphicsDevice GraphicsDevice { get; private set; }
        /// <summary>
        /// Only ToggleFullScreen changes this in this stub, unlike XNA, where IsFullScreen also has
        /// a public setter that takes effect on ApplyChanges.
        /// </summary>
        public bool IsFullScreen { get; private set; }

        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
            if (m_game.Window != null)
                m_game.Window.updateStyle();
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager m_graphicsDeviceManager;
        private Form m_form;
        private bool m_inTick = false;
        private Exception m_error;

        public ContentManager Content { get; } = new ContentManager();
        /// <summary>
        /// Null until Run in this stub, unlike XNA, whose Game has its window once it is
        /// constructed.
        /// </summary>
        public GameWindow Window { get; private set; }
        /// <summary>
        /// Stored but never read in this stub, so the cursor always shows, whereas XNA hides it
        /// over the window while this is false.
        /// </summary>
        public bool IsMouseVisible { get; set; }

        /// <summary>
        /// Opens the window, initializes, then runs Update and Draw until the window closes;
        /// an exception from the game ends the run and is thrown here.
        /// </summary>
        public void Run()
        {
            m_form = new Form();
            m_form.Text = GetType().Name;
            m_form.ClientSize = new Size(m_graphicsDeviceManager.PreferredBackBufferWidth, m_graphicsDeviceManager.PreferredBackBufferHeight);
            Window = new GameWindow(m_form, m_graphicsDeviceManager);
            m_graphicsDeviceManager.GraphicsDevice.m_window = m_form;
            Keyboard.attach(m_form);
            Mouse.attach(m_form);
            GameTime gameTime = new GameTime();
            using (Timer timer = new Timer { Interval = 16 })
            {
                timer.Tick += (sender, e) => tick(gameTime);
                try
                {
                    Initialize();
                    timer.Start();
                    Application.Run(m_form);
                }
                finally
                {
                    timer.Stop();
                    Mouse.attach(null);
                    Keyboard.m_keysDown.Clear();
                    m_graphicsDeviceManager.GraphicsDevice.m_window = null;
                }
            }
            UnloadContent();
            if (m_error != null)
                ExceptionDispatchInfo.Capture(m_error).Throw();
        }

        /// <summary>
        /// A tick that comes while the last one still runs (a modal dialog opened from Update
        /// keeps the timer going) is skipped.
        /// </summary>
        private void tick(GameTime gameTime)
        {
            if (m_inTick || m_form.IsDisposed)
                return;
            m_inTick = true;
            try
            {
                Update(gameTime);
                Draw(gameTime);
            }
            catch (Exception e)
            {
                m_error = e;
                m_form.Close();
            }
            finally
            {
                m_inTick = false;
            }
        }

        public void Exit()
        {
            if (m_form != null)
                m_form.Close();
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            if (m_form != null)
                m_form.Dispose();
        }
    }
}
