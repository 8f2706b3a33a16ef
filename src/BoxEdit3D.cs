using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class BoxEdit3D : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager m_graphicsDeviceManager;
        Scene m_scene;
        Floor m_floor;
        UserInput m_userInput;

        public BoxEdit3D()
        {
            m_graphicsDeviceManager = new GraphicsDeviceManager(this);
            // Start from 1280x1024 and shrink each side on its own below, so a small screen caps
            // only the side that does not fit.
            m_graphicsDeviceManager.PreferredBackBufferWidth = 1280;
            m_graphicsDeviceManager.PreferredBackBufferHeight = 1024;

            // check if the window size would not exceed the screen resolution
            if (m_graphicsDeviceManager.PreferredBackBufferWidth > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
            {
                // Uses the working area rather than the full screen, so the window leaves room for
                // the taskbar.
                m_graphicsDeviceManager.PreferredBackBufferWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            }
            if (m_graphicsDeviceManager.PreferredBackBufferHeight > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
            {
                m_graphicsDeviceManager.PreferredBackBufferHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            }

            // The scene must exist before the input handler, because the input handler is built
            // with it.
            m_scene = new Scene();
            m_floor = new Floor(m_graphicsDeviceManager);
            // Input gets a callback rather than a game reference, so it can close the application
            // through Exit().
            m_userInput = new UserInput(m_graphicsDeviceManager, m_scene, exitCallback);

            Content.RootDirectory = "Content";
        }

        private void exitCallback()
        {
            Exit();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Called first so components are initialized before the window is configured.
            base.Initialize();

            IsMouseVisible = true;

            // add event handler for resizing the window
            Window.AllowUserResizing = true;
            // The camera matrices depend on the client size and are rebuilt after every resize.
            Window.ClientSizeChanged += new EventHandler(Window_ClientSizeChanged);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Static resources are loaded here because the graphics device is not ready in the
            // constructor.
            Box.loadResources(m_graphicsDeviceManager, Content);
            m_floor.loadResources(Content);
            TranslationGizmo.loadResources(Content);
            RotationGizmo.loadResources(Content);
            ScaleGizmo.loadResources(Content);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            Box.unloadResources();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            m_userInput.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            m_graphicsDeviceManager.GraphicsDevice.Clear(Color.DarkSlateGray);

            // One view-projection matrix is shared by all three render calls so they stay in the
            // same frame.
            Matrix viewProj = m_userInput.getViewProjectionMatrix();

            // render everything to the framebufer
            m_scene.render(viewProj);
            // The gizmo is drawn after the scene and before the floor, and it is drawn with the
            // same matrix as both.
            m_userInput.renderGizmo(viewProj);
            m_floor.render(viewProj);

            base.Draw(gameTime);
        }

        private void Window_ClientSizeChanged(Object sender, EventArgs e)
        {
            m_userInput.updateCameraMatrices();
        }
    }
}
