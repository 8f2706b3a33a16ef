/*
 * Checks each editor job end to end through the program's own classes, with input faked by writing
 * to the test-settable Mouse.m_state and Keyboard.m_keysDown. A few tests start the real game loop
 * through RunGame and read the window or private state from timer ticks. Most tests drive an
 * Editor helper frame by frame instead, with Frame, Press, Click, DoubleClick and Drag. They then
 * check the Scene, comparing vectors with Editor.Near. The start view puts a box double-clicked at
 * pixel (640, 800) at (0, 0, 3.562). Many tests build on that position and on the X handle pixel
 * (832, 800) of a selected box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using Timer = System.Windows.Forms.Timer;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BoxEdit3D.Tests
{
    /// <summary>One test a job of the editor, each through the program's own classes.</summary>
    public class JobTests
    {
        /// <summary>
        /// Runs the game; each step runs on a tick of a timer beside the game loop. Returns false
        /// when the steps did not end the game and a last tick had to.
        /// </summary>
        static bool RunGame(BoxEdit3D game, params Action<Form>[] steps)
        {
            // Counts the ticks that ran a step. The return value compares it with the number of
            // steps after the game has stopped.
            int step = 0;
            // A Windows Forms timer raises Tick on the UI thread's message loop, which game.Run
            // pumps, so the steps touch the form safely between frames. Disposing the timer at the
            // end of the using block stops it.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Step i runs on tick i+1. Once every step has run, the next tick exits the
                    // game, so a test whose steps never exit still ends about 200 ms later.
                    if (step < steps.Length)
                        steps[step](Application.OpenForms[0]);
                    else
                        game.Exit();
                    // The counter also grows on the exiting tick. With two steps where the second
                    // calls Exit, step ends at 2 and RunGame returns true. If an extra tick had to
                    // exit the game, step ends at 3 and RunGame returns false.
                    step++;
                };
                timer.Start();
                // Blocks until the game exits, so everything after this line sees the final value
                // of step.
                game.Run();
            }
            return step == steps.Length;
        }

        [Fact]
        public void StartOpensAResizableWindowOfTheCappedSizeClearedDarkSlateGray()
        {
            // These start as values the window cannot report. They are filled inside the step and
            // asserted only after Run has returned.
            Size clientSize = Size.Empty;
            Color background = Color.Empty;
            FormBorderStyle border = FormBorderStyle.None;
            using (BoxEdit3D game = new BoxEdit3D())
                Assert.True(RunGame(game, form =>
                {
                    clientSize = form.ClientSize;
                    background = form.BackColor;
                    border = form.FormBorderStyle;
                    // Exiting from the step itself makes RunGame return true, which asserts that
                    // nothing else had to close the game.
                    game.Exit();
                }));

            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // Expects 1280 by 1024, each side capped to the primary screen's working area.
            Assert.Equal(new Size(Math.Min(1280, workingArea.Width), Math.Min(1024, workingArea.Height)), clientSize);
            // Compared as ARGB because Color equality also compares whether a value is a named
            // color, which the form's BackColor need not match.
            Assert.Equal(Color.DarkSlateGray.ToArgb(), background.ToArgb());
            Assert.Equal(FormBorderStyle.Sizable, border);
        }

        [Fact]
        public void CameraMovesWithWAndTurnsWithARightDrag()
        {
            Editor editor = new Editor();
            // A frame with W held moves the camera. The new box lands at Z 3.462, which is 0.1
            // nearer than the 3.562 the start view gives.
            editor.Frame(Keys.W);
            editor.DoubleClick(640, 800);
            Editor.Near(new Vector3(0, 0, 3.462f), editor.Scene.getBox(0).getTranslation());

            // A frame without the button records the start position, so the next frame sees a 100
            // pixel move to the left while the right button is held.
            Mouse.SetPosition(640, 700);
            editor.Frame();
            Mouse.m_state.RightButton = ButtonState.Pressed;
            Mouse.SetPosition(540, 700);
            editor.Frame();
            Mouse.m_state.RightButton = ButtonState.Released;
            editor.DoubleClick(640, 800);
            // After the turn, the same pixel looks further left, so the second box lands at an X
            // below -0.5.
            Assert.True(editor.Scene.getBox(1).getTranslation().X < -0.5f);
        }

        [Fact]
        public void RResetsTheView()
        {
            Editor editor = new Editor();
            editor.Frame(Keys.W);
            editor.Frame(Keys.Space);
            editor.Press(Keys.R);
            editor.DoubleClick(640, 800);
            // After R, the box lands at the start view's 3.562 again, even though W and Space had
            // moved the camera first.
            Editor.Near(new Vector3(0, 0, 3.562f), editor.Scene.getBox(0).getTranslation());
        }

        [Fact]
        public void ResizingTheWindowGivesTheCameraTheNewAspect()
        {
            Matrix projection = Matrix.Identity;
            using (BoxEdit3D game = new BoxEdit3D())
            {
                // m_userInput is private to the game, so it is read by reflection before Run. The
                // step reads the projection later through that reference.
                UserInput input = (UserInput)typeof(BoxEdit3D)
                    .GetField("m_userInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                // The resize happens on one tick and the projection is read on the next, which
                // gives the game a frame to react to the new client size.
                Assert.True(RunGame(game,
                    form => form.ClientSize = new Size(600, 300),
                    form => { projection = input.getProjectionMatrix(); game.Exit(); }));
            }
            // For a perspective projection, M11 is M22 divided by the aspect ratio, so the ratio
            // is the aspect: 600 / 300 = 2.
            Assert.Equal(2.0f, projection.M22 / projection.M11, 3);
        }

        [Fact]
        public void DoubleClickOnTheFloorCreatesOneSelectedUndoableBoxThere()
        {
            Editor editor = Editor.WithBox();
            Assert.Equal(1, editor.Scene.numberOfBoxes());
            Assert.True(editor.Scene.getBox(0).getSelectedStatus());
            Editor.Near(new Vector3(0, 0, 3.562f), editor.Scene.getBox(0).getTranslation());

            // One undo removes the box, so creating it was a single command on the history.
            editor.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(0, editor.Scene.numberOfBoxes());
        }

        [Fact]
        public void ClickSelectsABoxAndClickOnEmptySpaceDeselects()
        {
            Editor editor = Editor.WithBox();
            // A second double-click, further left, adds box 1 and selects it in place of box 0.
            editor.DoubleClick(256, 800);
            Assert.Equal(1, editor.Scene.getSelectedBoxNumber());

            // A single click on box 0 selects it and clears the flag on box 1.
            editor.Click(640, 800);
            Assert.Equal(0, editor.Scene.getSelectedBoxNumber());
            Assert.False(editor.Scene.getBox(1).getSelectedStatus());

            // Pixel (640, 100) picks nothing in the start view, so the click clears the selection.
            editor.Click(640, 100);
            Assert.False(editor.Scene.isBoxSelected());
            Assert.False(editor.Scene.getBox(0).getSelectedStatus());
        }

        [Fact]
        public void GizmoKeysSwitchTheGizmoBoundToTheSelectedBox()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.D4);
            // The 4 key is pressed first, so the check below proves that 2 replaced the scale
            // gizmo: the drag moves the box and leaves its scale at one.
            editor.Press(Keys.D2);
            editor.Drag(832, 800, 932, 800);
            Box box = editor.Scene.getBox(0);
            Editor.Near(new Vector3(1, 0, 3.562f), box.getTranslation());
            Editor.Near(Vector3.One, box.getScale());

            editor.Press(Keys.D1);
            // With the 1 key, the press at (1024, 800) hits no handle. The box stays put and the
            // press counts as a click that picks nothing, which deselects.
            editor.Drag(1024, 800, 1124, 800);
            Editor.Near(new Vector3(1, 0, 3.562f), box.getTranslation());
            Assert.False(editor.Scene.isBoxSelected());
        }

        [Fact]
        public void DraggingTheXHandleMovesAlongXAsOneUndoableCommand()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.D2);
            // The drag also moves 50 pixels up, yet only X changes: 100 pixels along the handle
            // give 1 unit.
            editor.Drag(832, 800, 932, 750);
            Editor.Near(new Vector3(1, 0, 3.562f), editor.Scene.getBox(0).getTranslation());

            // The first undo reverts the whole drag and the second removes the box, so the drag
            // was recorded as one command.
            editor.Press(Keys.LeftControl, Keys.Z);
            Editor.Near(new Vector3(0, 0, 3.562f), editor.Scene.getBox(0).getTranslation());
            editor.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(0, editor.Scene.numberOfBoxes());
        }

        [Fact]
        public void DraggingTheYRingTurnsAboutYAsOneUndoableCommand()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.D3);
            // A 100 pixel drag across the Y ring turns the box by 0.1π. The quaternion's half
            // angle of 0.05π gives Y = sin(0.05π) and W = cos(0.05π).
            editor.Drag(799, 853, 899, 853);
            Quaternion rotation = editor.Scene.getBox(0).getRotation();
            Assert.Equal(0, rotation.X, 4);
            Assert.Equal(Math.Sin(0.05 * Math.PI), rotation.Y, 4);
            Assert.Equal(0, rotation.Z, 4);
            Assert.Equal(Math.Cos(0.05 * Math.PI), rotation.W, 4);

            editor.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(Quaternion.Identity, editor.Scene.getBox(0).getRotation());
        }

        [Fact]
        public void DraggingTheXScaleHandleScalesXNeverBelowAThousandthAsOneUndoableCommand()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.D4);
            // A 500 pixel drag to the left would push X scale below zero. It stops at 0.001, while
            // Y and Z stay at 1.
            editor.Drag(832, 800, 332, 800);
            Editor.Near(new Vector3(0.001f, 1, 1), editor.Scene.getBox(0).getScale());

            editor.Press(Keys.LeftControl, Keys.Z);
            Editor.Near(Vector3.One, editor.Scene.getBox(0).getScale());
        }

        [Fact]
        public void CtrlZAndCtrlYUndoAndRedoAndRebindTheGizmo()
        {
            Editor editor = new Editor();
            // The gizmo is chosen before any box exists, so the drag at the end tests that it
            // binds to a box created or restored later.
            editor.Press(Keys.D2);
            editor.DoubleClick(640, 800);
            // Z without Control must not undo.
            editor.Press(Keys.Z);
            Assert.Equal(1, editor.Scene.numberOfBoxes());

            editor.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(0, editor.Scene.numberOfBoxes());
            editor.Press(Keys.LeftControl, Keys.Y);
            // Redo brings the box back as the selected box.
            Assert.True(editor.Scene.getBox(0).getSelectedStatus());

            // The X handle drag works on the redone box, so redo bound the translation gizmo to it
            // again.
            editor.Drag(832, 800, 932, 800);
            Editor.Near(new Vector3(1, 0, 3.562f), editor.Scene.getBox(0).getTranslation());
        }

        [Fact]
        public void DeleteRemovesTheSelectedBoxUndoably()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.Delete);
            Assert.Equal(0, editor.Scene.numberOfBoxes());

            // Undo brings the deleted box back, so deletion went through the history.
            editor.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(1, editor.Scene.numberOfBoxes());
        }

        [Fact]
        public void NEmptiesTheSceneAndTheHistory()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.N);
            Assert.Equal(0, editor.Scene.numberOfBoxes());

            // N also clears the history, so neither undo nor redo can bring the box back.
            editor.Press(Keys.LeftControl, Keys.Z);
            editor.Press(Keys.LeftControl, Keys.Y);
            Assert.Equal(0, editor.Scene.numberOfBoxes());
        }

        /// <summary>
        /// Builds a box whose translation, scale and rotation all differ from the defaults. The
        /// rotation is 0.5 rad about Y.
        /// </summary>
        static Box TransformedBox(Editor editor)
        {
            Box box = new Box(editor.Graphics);
            box.setTranslation(new Vector3(1, 2, 3));
            box.setScale(new Vector3(2, 3, 4));
            box.setRotation(Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 0.5f));
            // The test assembly's own path is a file that exists; Box refuses a texture path with
            // no file behind it.
            box.setTextureFilename(typeof(JobTests).Assembly.Location);
            return box;
        }

        [Fact]
        public void SaveWritesEveryBoxToXml()
        {
            Editor editor = new Editor();
            editor.Scene.addBox(TransformedBox(editor));
            editor.Scene.addBox(new Box(editor.Graphics));
            string file = Path.GetTempFileName();
            editor.Scene.saveSceneToXML(file);

            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.Load(file);
            System.Xml.XmlNodeList boxes = xml.DocumentElement.ChildNodes;
            Assert.Equal(2, boxes.Count);
            // Each child of the root element is one box, in the order the boxes were added.
            Assert.Equal("3", boxes[0]["translation"]["Z"].InnerText);
            Assert.Equal("4", boxes[0]["scale"]["Z"].InnerText);
            // A rotation of 0.5 rad about Y stores Y = sin(0.25). It is parsed with the invariant
            // culture because the file is written that way, whatever the machine's culture.
            Assert.Equal(Math.Sin(0.25), double.Parse(boxes[0]["rotation"]["Y"].InnerText, System.Globalization.CultureInfo.InvariantCulture), 6);
            Assert.Equal(typeof(JobTests).Assembly.Location, boxes[0]["texturePath"].InnerText);
            File.Delete(file);
        }

        [Fact]
        public void LoadReplacesTheSceneWithTheSavedBoxes()
        {
            Editor editor = new Editor();
            Box saved = TransformedBox(editor);
            editor.Scene.addBox(saved);
            string file = Path.GetTempFileName();
            editor.Scene.saveSceneToXML(file);

            // A second scene holding two boxes shows that loading replaces the boxes instead of
            // adding to them.
            Scene scene = new Scene();
            scene.addBox(new Box(editor.Graphics));
            scene.addBox(new Box(editor.Graphics));
            Assert.True(scene.loadSceneFromXML(editor.Graphics, file));
            Assert.Equal(1, scene.numberOfBoxes());
            // A loaded scene starts with nothing selected.
            Assert.False(scene.isBoxSelected());
            Box loaded = scene.getBox(0);
            // The values are compared exactly, so saving and loading must keep every float.
            Assert.Equal(saved.getTranslation(), loaded.getTranslation());
            Assert.Equal(saved.getScale(), loaded.getScale());
            Assert.Equal(saved.getRotation(), loaded.getRotation());
            Assert.Equal(saved.getTextureFilename(), loaded.getTextureFilename());
            File.Delete(file);
        }

        [Fact]
        public void TextureCommandSetsTheImageUndoablyAndTheManagerLoadsItOnce()
        {
            Editor editor = Editor.WithBox();
            string image = Path.GetTempFileName();
            // A real 4 by 4 PNG, since the texture manager must decode the file.
            using (Bitmap bitmap = new Bitmap(4, 4))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            CommandHistory history = new CommandHistory();
            Box box = editor.Scene.getSelectedBox();
            history.executeAndAddCommand(new TextureCommand(box, image));
            Assert.Equal(image, box.getTextureFilename());
            history.undoCommand();
            // Undo puts back the box's previous texture filename, the empty string.
            Assert.Equal("", box.getTextureFilename());

            TextureManager textures = new TextureManager(editor.Graphics);
            Texture2D texture = textures.getTexture(image);
            Assert.NotNull(texture);
            // The second request returns the same instance, so the manager loads each file once
            // and then serves it from its cache.
            Assert.Same(texture, textures.getTexture(image));
            File.Delete(image);
        }

        [Fact]
        public void DrawingSetsTheEffectsOfTheBoxAndTheGizmoAndRestoresTheRenderState()
        {
            Editor editor = Editor.WithBox();
            editor.Press(Keys.D2);
            Matrix viewProj = editor.Input.getViewProjectionMatrix();
            RenderState state = editor.Graphics.GraphicsDevice.RenderState;
            // The render state is set to known values beforehand. The asserts at the end prove
            // that the box, gizmo and floor drawing each put them back.
            state.CullMode = CullMode.CullCounterClockwiseFace;
            state.AlphaBlendEnable = false;
            Floor floor = new Floor(editor.Graphics);
            floor.loadResources(new Microsoft.Xna.Framework.Content.ContentManager { RootDirectory = "Content" });

            editor.Scene.render(viewProj);
            editor.Input.renderGizmo(viewProj);
            floor.render(viewProj);

            Box box = editor.Scene.getBox(0);
            EffectParameterCollection cube = Box.cubeModel.Meshes[0].MeshParts[0].Effect.Parameters;
            // m_value exposes what the last draw wrote. The cube's matrix is the box's full
            // transform times view-projection.
            Assert.Equal(box.getTransformMatrix() * viewProj, cube["g_worldViewProj"].m_value);
            // The box has no texture, so the effect is told not to sample one.
            Assert.Equal(false, cube["g_useTexture"].m_value);
            EffectParameterCollection handle = new TranslationGizmo(editor.Graphics).getGizmoPart(0).Meshes[0].MeshParts[0].Effect.Parameters;
            // The gizmo handle follows the box's transform without its rotation, so the handles
            // stay aligned with the world axes.
            Assert.Equal(box.getTransformMatrixWithoutRotation() * viewProj, handle["g_worldViewProj"].m_value);
            Assert.Equal(CullMode.CullCounterClockwiseFace, state.CullMode);
            Assert.False(state.AlphaBlendEnable);
        }

        [Fact]
        public void EscapeClosesTheWindowAndRunReturns()
        {
            using (BoxEdit3D game = new BoxEdit3D())
                Assert.True(RunGame(game, form => Keyboard.m_keysDown.Add(Keys.Escape)));
        }
    }
}
