/*
 * Turns each frame's keyboard and mouse state into camera movement, scene edits and gizmo drags.
 * Held movement keys act on every frame. One-shot keys use a ButtonDown latch that is set on the
 * first frame the key is down and cleared once it is up, so the action fires once per press. Edits
 * are built as commands and run through CommandHistory. A left-button press is resolved by Picking
 * into a box, a gizmo part or a ground-plane point. While the button is held it drives the current
 * gizmo, and on release the drag becomes a command.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace BoxEdit3D
{
    class UserInput
    {
        private Camera m_camera;
        private Scene m_scene;
        private CommandHistory m_commandHistory;
        private Picking m_picking;
        private GraphicsDeviceManager m_graphics;

        /// <summary>
        /// Supplied by the owner for Escape. It is called on every frame the key is down, and
        /// Update carries on after it returns.
        /// </summary>
        public delegate void simpleCallback();
        simpleCallback m_exitCallback;

        /// <summary>
        /// Keys 1 to 4 choose a mode, and each mode maps to one of the gizmo fields below.
        /// </summary>
        enum GizmoMode
        {
            NoGizmo,
            TranslationGizmo,
            RotationGizmo,
            ScaleGizmo,
        }
        /// <summary>
        /// Never null: NoGizmo uses the dummy gizmo, so every call through this field works without
        /// checking the mode.
        /// </summary>
        private Gizmo m_currentGizmo;
        private DummyGizmo m_dummyGizmo;
        private TranslationGizmo m_translationGizmo;
        private RotationGizmo m_rotationGizmo;
        private ScaleGizmo m_scaleGizmo;
        private GizmoMode m_currentMode = GizmoMode.NoGizmo;

        /// <summary>
        /// Remembers the left button across frames so that press and release edges can be told
        /// apart from a held button.
        /// </summary>
        private bool m_leftMouseButtonPressed = false;
        private bool m_detectedDoubleClick = false;
        /// <summary>
        /// Time of the last release. A press counts as a double click only when it lands on the
        /// last release pixel within 350 ms of it. DateTime.MinValue makes the elapsed time huge,
        /// so the next press cannot be a double click.
        /// </summary>
        private DateTime m_lastMouseClick = DateTime.MinValue;
        private int m_lastMouseClickPosX = -1;
        private int m_lastMouseClickPosY = -1;
        
        /// <summary>
        /// One latch per one-shot key. Each latch is cleared only when its own key is up.
        /// </summary>
        private bool m_undoButtonDown = false;
        private bool m_redoButtonDown = false;
        private bool m_delButtonDown = false;
        private bool m_resetViewButtonDown = false;
        private bool m_resetSceneButtonDown = false;
        private bool m_xmlLoadButtonDown = false;
        private bool m_xmlSaveButtonDown = false;
        private bool m_textureLoadButtonDown = false;

        private OpenFileDialog m_xmlOpenFileDialog;
        private SaveFileDialog m_xmlSaveFileDialog;
        private OpenFileDialog m_textureOpenFileDialog;

        /// <summary>
        /// The camera, picking helper, history and all four gizmos are created here and belong to
        /// this object. The scene and graphics manager are shared with the caller.
        /// </summary>
        public UserInput(GraphicsDeviceManager graphics, Scene scene, simpleCallback exitCallback)
        {
            m_graphics = graphics;
            m_camera = new Camera(m_graphics);
            m_scene = scene;
            m_picking = new Picking(m_graphics);
            m_commandHistory = new CommandHistory();
            
            m_translationGizmo = new TranslationGizmo(m_graphics);
            m_rotationGizmo = new RotationGizmo(m_graphics);
            m_scaleGizmo = new ScaleGizmo(m_graphics);
            m_dummyGizmo = new DummyGizmo(m_graphics);
            m_currentGizmo = m_dummyGizmo;
            m_currentMode = GizmoMode.NoGizmo;

            m_exitCallback = exitCallback;

            m_xmlOpenFileDialog = new OpenFileDialog();
            m_xmlSaveFileDialog = new SaveFileDialog();
            m_textureOpenFileDialog = new OpenFileDialog();

            m_xmlOpenFileDialog.DefaultExt = "xml";
            m_xmlOpenFileDialog.Filter = "XML files(*.xml)|*.xml";
            m_xmlSaveFileDialog.DefaultExt = "xml";
            m_xmlSaveFileDialog.Filter = "XML files(*.xml)|*.xml";
            // Filter strings alternate descriptions and patterns separated by bars. The first pair
            // lists every extension in a single pattern.
            m_textureOpenFileDialog.Filter = "All supported file formats" +
                                           "|*.bmp;*.dds;*.dib;*.hdr;*.jpg;*pfm;*.png;*.ppm;*.tga" +
                                           "|Windows bitmap files (*.bmp, *.dib)|*.bmp;*.dib" +
                                           "|DirectDrawSurface files (*.dds)|*.dds" +
                                           "|High dynamic-range files (*.hdr)|*.hdr" +
                                           "|JPEG files (*.jpg)|*.jpg" +
                                           "|Portable float map files (*.pfm)|*.pfm" +
                                           "|Portable Network Graphics files (*.png)|*.png" +
                                           "|Portable pixmap files (*.ppm)|*.ppm" +
                                           "|Truevision Targa image files (*.tga)|*.tga";
        }

        public void Update(GameTime time)
        {
            // The camera reads the mouse before anything else, so look input still applies on
            // frames that return early below.
            m_camera.handleMouseInput();
            KeyboardState keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(Keys.W))
            {
                m_camera.moveForward();
            }
            if (keyboardState.IsKeyDown(Keys.S))
            {
                m_camera.moveBackward();
            }
            if (keyboardState.IsKeyDown(Keys.A))
            {
                m_camera.strafeLeft();
            }
            if (keyboardState.IsKeyDown(Keys.D))
            {
                m_camera.strafeRight();
            }
            if (keyboardState.IsKeyDown(Keys.Space))
            {
                m_camera.moveUp();
            }
            if (keyboardState.IsKeyDown(Keys.LeftShift))
            {
                m_camera.moveDown();
            }


            if (keyboardState.IsKeyDown(Keys.Escape))
            {
                m_exitCallback();
            }
            
            // Undo needs Left Control together with Z. The latch depends on Z alone, so releasing
            // Control while Z stays down does not repeat the undo. updateGizmo re-reads the
            // selection afterwards, since history commands act on the scene.
            if (keyboardState.IsKeyDown(Keys.LeftControl))
            {
                if (keyboardState.IsKeyDown(Keys.Z))
                {
                    if (!m_undoButtonDown)
                    {
                        m_commandHistory.undoCommand();
                        updateGizmo();
                        m_undoButtonDown = true;
                    }
                }
            }
            if (keyboardState.IsKeyUp(Keys.Z))
                m_undoButtonDown = false;


            // Redo uses the same Control plus key latch pattern with Y.
            if (keyboardState.IsKeyDown(Keys.LeftControl))
            {
                if (keyboardState.IsKeyDown(Keys.Y))
                {
                    if (!m_redoButtonDown)
                    {
                        m_commandHistory.redoCommand();
                        updateGizmo();
                        m_redoButtonDown = true;
                    }
                }
            }
            if (keyboardState.IsKeyUp(Keys.Y))
                m_redoButtonDown = false;


            // No latch is needed here: updateGizmoMode does nothing when the mode is already
            // current, so holding the key is harmless.
            if (keyboardState.IsKeyDown(Keys.D1))
                updateGizmoMode(GizmoMode.NoGizmo);
            if (keyboardState.IsKeyDown(Keys.D2))
                updateGizmoMode(GizmoMode.TranslationGizmo);
            if (keyboardState.IsKeyDown(Keys.D3))
                updateGizmoMode(GizmoMode.RotationGizmo);
            if (keyboardState.IsKeyDown(Keys.D4))
                updateGizmoMode(GizmoMode.ScaleGizmo);

            // The file dialog is a Windows Forms window, so fullscreen is left before it opens and
            // restored afterwards. The second check toggles again if the device is still
            // fullscreen after the first toggle.
            if (keyboardState.IsKeyDown(Keys.L))
            {
                if (!m_xmlLoadButtonDown)
                {
                    m_xmlLoadButtonDown = true;
                    bool toggledFullscreen = m_graphics.IsFullScreen;
                    if (toggledFullscreen)
                        m_graphics.ToggleFullScreen();
                    if (m_graphics.IsFullScreen)
                        m_graphics.ToggleFullScreen();
                    if (m_xmlOpenFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // History is cleared only when the load succeeds, because the recorded
                        // commands hold boxes from the replaced list. A failed load keeps the
                        // history.
                        if (m_scene.loadSceneFromXML(m_graphics, m_xmlOpenFileDialog.FileName))
                        {
                            m_commandHistory.ClearHistory();
                        }
                        if (toggledFullscreen)
                            m_graphics.ToggleFullScreen();
                        // Returning skips the rest of this frame, including mouse handling, once
                        // the dialog has closed.
                        return;
                    }
                    if (toggledFullscreen)
                        m_graphics.ToggleFullScreen();
                }
            }
            if (keyboardState.IsKeyUp(Keys.L))
                m_xmlLoadButtonDown = false;

            // Saving goes through the same fullscreen handling and leaves the scene and the
            // history untouched.
            if (keyboardState.IsKeyDown(Keys.K))
            {
                if (!m_xmlSaveButtonDown)
                {
                    m_xmlSaveButtonDown = true;
                    bool toggledFullscreen = m_graphics.IsFullScreen;
                    if (toggledFullscreen)
                        m_graphics.ToggleFullScreen();
                    if (m_xmlSaveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        m_scene.saveSceneToXML(m_xmlSaveFileDialog.FileName);
                        if (toggledFullscreen)
                            m_graphics.ToggleFullScreen();
                        return;
                    }
                    if (toggledFullscreen)
                        m_graphics.ToggleFullScreen();
                }
            }
            if(keyboardState.IsKeyUp(Keys.K))
                m_xmlSaveButtonDown = false;


            // A texture change needs a selected box and is recorded in the history like the other
            // edits. Cancelling the dialog records nothing.
            if (keyboardState.IsKeyDown(Keys.T))
            {
                if (!m_textureLoadButtonDown)
                {
                    m_textureLoadButtonDown = true;    
                    if (m_scene.isBoxSelected())
                    {
                        bool toggledFullscreen = m_graphics.IsFullScreen;
                        if (toggledFullscreen)
                            m_graphics.ToggleFullScreen();
                        if (m_textureOpenFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            TextureCommand command = new TextureCommand(m_scene.getSelectedBox(), m_textureOpenFileDialog.FileName);
                            m_commandHistory.executeAndAddCommand(command);
                        }
                        if (toggledFullscreen)
                            m_graphics.ToggleFullScreen();
                    }
                }
            }
            if (keyboardState.IsKeyUp(Keys.T))
                m_textureLoadButtonDown = false;

            // The selected box is passed to a DestroyCommand, and updateGizmo then moves the gizmo
            // to whatever selection remains.
            if (keyboardState.IsKeyDown(Keys.Delete))
            {
                if (!m_delButtonDown)
                {
                    m_delButtonDown = true;
                    if (m_scene.isBoxSelected())
                    {
                        DestroyCommand command = new DestroyCommand(m_scene.getSelectedBox(), m_scene);
                        m_commandHistory.executeAndAddCommand(command);
                        updateGizmo();
                    }
                }
            }
            if (keyboardState.IsKeyUp(Keys.Delete))
                m_delButtonDown = false;

            // N empties the scene and the history together, so no stored command is left holding a
            // removed box. The gizmo is not refreshed here, but renderGizmo draws nothing because
            // the selection is now -1.
            if (keyboardState.IsKeyDown(Keys.N))
            {
                if (!m_resetSceneButtonDown)
                {
                    m_resetSceneButtonDown = true;
                    m_scene.reset();
                    m_commandHistory.ClearHistory();
                    return;
                }
            }
            if (keyboardState.IsKeyUp(Keys.N))
                m_resetSceneButtonDown = false;

            // R restores the camera and ends this frame's handling.
            if (keyboardState.IsKeyDown(Keys.R))
            {
                if (!m_resetViewButtonDown)
                {
                    m_resetViewButtonDown = true;
                    m_camera.reset();
                    return;
                }
            }
            if (keyboardState.IsKeyUp(Keys.R))
                m_resetViewButtonDown = false;


            // There are three mouse cases. A button held since an earlier frame drives the current
            // gizmo, a new press picks, and a release ends the click. A button that stays released
            // does nothing.
            MouseState mouseState = Mouse.GetState();
            if (m_leftMouseButtonPressed && mouseState.LeftButton == ButtonState.Pressed)
            {
                m_currentGizmo.handleMouseInput(m_camera.getViewProjectionMatrix());
            }
            else if (!m_leftMouseButtonPressed && mouseState.LeftButton == ButtonState.Pressed)
            {
                m_leftMouseButtonPressed = true;

                // Measured from the last release rather than the last press, so how long the first
                // click was held does not matter.
                TimeSpan timeDifference = DateTime.Now - m_lastMouseClick;

                bool pickBox = false, pickGizmoPart = false, pickPlane = false;
                int pickedBoxId = -1, pickedGizmoPartId = -1;
                Vector3 planeIntersection = Vector3.Zero;

                // PerformPicking keeps the nearest hit, so a closer gizmo part replaces a farther
                // box. The plane point is used only when no model was hit and the crossing lies in
                // front of the ray origin. The flags below are therefore exclusive, and all of
                // them stay false when it returns false.
                if (m_picking.PerformPicking(m_camera.getProjectionMatrix(), m_camera.getViewMatrix(), 
                    m_scene, m_currentGizmo, 
                    out pickedBoxId, out pickedGizmoPartId, out planeIntersection))
                {
                    if (pickedBoxId != -1) pickBox = true;
                    else if (pickedGizmoPartId != -1) pickGizmoPart = true;
                    else pickPlane = true;
                }

                // Example: a release at (200, 150) followed 300 ms later by a press at (200, 150)
                // is a double click. Moving one pixel, or waiting 400 ms, makes it a single click.
                if (mouseState.X == m_lastMouseClickPosX && mouseState.Y == m_lastMouseClickPosY && timeDifference.TotalMilliseconds <= 350)
                {
                    m_detectedDoubleClick = true;
                    // Double-clicking the ground creates a box at the plane point through a
                    // CreateCommand. Double-clicking a gizmo part, or missing everything, does
                    // nothing and does not deselect.
                    if (pickPlane)
                    {
                        Box newBox = new Box(m_graphics);
                        newBox.setTranslation(planeIntersection);
                        CreateCommand command = new CreateCommand(newBox, m_scene);
                        m_commandHistory.executeAndAddCommand(command);
                        updateGizmo();
                    }
                    else if (pickBox)
                    {
                        selectBox(pickedBoxId);
                    }
                }
                else
                {
                    // On a single click, a box is selected, a gizmo part starts a drag, and ground
                    // or empty space clears the selection.
                    if (pickBox)
                        selectBox(pickedBoxId);
                    else if (pickGizmoPart)
                        m_currentGizmo.startDrag(pickedGizmoPartId);
                    else
                    {
                        selectBox(-1);
                        updateGizmo();
                    }
                }
            }
            else if (m_leftMouseButtonPressed && mouseState.LeftButton == ButtonState.Released)
            {
                // The position is stored at release, so the next press is compared with where this
                // click ended.
                m_lastMouseClickPosX = mouseState.X;
                m_lastMouseClickPosY = mouseState.Y;

                // After a double click the time is reset, so a quick third click starts a new pair
                // instead of forming another double click.
                if(m_detectedDoubleClick)
                {
                    m_lastMouseClick = DateTime.MinValue;
                    m_detectedDoubleClick = false;
                }
                else
                    m_lastMouseClick = DateTime.Now;

                m_leftMouseButtonPressed = false;
                // applyDrag is called on every release, and a null result records nothing.
                Command command = m_currentGizmo.applyDrag();
                if (command != null)
                {
                    m_commandHistory.executeAndAddCommand(command);
                }
            }
        }

        /// <summary>
        /// The gizmo drops its old target before the selection changes. It is then given the new
        /// box, or loses focus when nothing is selected.
        /// </summary>
        private void selectBox(int boxNumber)
        {
            gizmoLostFocus();
            m_scene.selectBox(boxNumber);
            gizmoGotNewBox();
        }

        /// <summary>
        /// Re-attaches the current gizmo to the scene's selection after commands that may have
        /// changed it.
        /// </summary>
        private void updateGizmo()
        {
            gizmoLostFocus();
            gizmoGotNewBox();
        }

        private void gizmoLostFocus()
        {
            m_currentGizmo.lostFocus();
        }

        private void gizmoGotNewBox()
        {
            if (m_scene.isBoxSelected())
            {
                Box box = m_scene.getSelectedBox();
                m_currentGizmo.setUsedBox(box);
            }
            else
                gizmoLostFocus();
        }

        /// <summary>
        /// On a real change, the outgoing gizmo loses focus before the swap and the incoming one
        /// receives the selected box. An unchanged mode returns at once.
        /// </summary>
        private void updateGizmoMode(GizmoMode mode)
        {
            if (m_currentMode != mode)
            {
                gizmoLostFocus();
                m_currentMode = mode;
                switch (m_currentMode)
                {
                    case GizmoMode.NoGizmo: m_currentGizmo = m_dummyGizmo;
                        break;
                    case GizmoMode.TranslationGizmo: m_currentGizmo = m_translationGizmo;
                        break;
                    case GizmoMode.RotationGizmo: m_currentGizmo = m_rotationGizmo;
                        break;
                    case GizmoMode.ScaleGizmo: m_currentGizmo = m_scaleGizmo;
                        break;
                }
                gizmoGotNewBox();
            }
        }

        public Matrix getViewMatrix()
        {
            return m_camera.getViewMatrix();
        }

        public Matrix getProjectionMatrix()
        {
            return m_camera.getProjectionMatrix();
        }

        public Matrix getViewProjectionMatrix()
        {
            return m_camera.getViewProjectionMatrix();
        }

        /// <summary>
        /// The gizmo is drawn only while a box is selected.
        /// </summary>
        public void renderGizmo(Matrix viewProjMatrix)
        {
            if (m_scene.isBoxSelected())
            {
                m_currentGizmo.render(viewProjMatrix);
            }
        }
        public void updateCameraMatrices()
        {
            m_camera.updateMatrices();
        }
    }
}
