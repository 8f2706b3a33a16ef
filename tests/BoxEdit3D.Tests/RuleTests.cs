/*
 * Pins down the rules and error branches the editor jobs rely on, one class at a time. It covers
 * command history, box limits, scene selection, scene loading, picking maths, gizmo drags, camera
 * pitch and the texture cache. Each test builds its objects directly on graphics from
 * Editor.LoadedGraphics, with no game loop. Mouse input is faked through Mouse.SetPosition and
 * Mouse.m_state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BoxEdit3D.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// graphics manager.
        /// </summary>
        readonly GraphicsDeviceManager m_graphics = Editor.LoadedGraphics();

        [Fact]
        public void CommandHistoryDropsTheRedoBranchOnANewCommandAndIgnoresUndoRedoWithNothingToDo()
        {
            Box box = new Box(m_graphics);
            CommandHistory history = new CommandHistory();
            // Undo and redo on an empty history must do nothing and must not throw.
            history.undoCommand();
            history.redoCommand();

            history.executeAndAddCommand(new TranslateCommand(box, new Vector3(1, 0, 0)));
            history.executeAndAddCommand(new TranslateCommand(box, new Vector3(2, 0, 0)));
            history.undoCommand();
            history.undoCommand();
            // Two undos followed by a new command drop the two undone commands, so no redo is
            // left.
            history.executeAndAddCommand(new TranslateCommand(box, new Vector3(3, 0, 0)));
            Assert.False(history.isRedoPossible());
            history.redoCommand();
            Assert.Equal(new Vector3(3, 0, 0), box.getTranslation());

            history.undoCommand();
            // Only the latest command is left on the history. After undoing it the box is back at
            // zero, and a further undo changes nothing.
            Assert.False(history.isUndoPossible());
            history.undoCommand();
            Assert.Equal(Vector3.Zero, box.getTranslation());
        }

        [Fact]
        public void BoxIgnoresANonPositiveScaleAndRefusesAMissingTextureFile()
        {
            Box box = new Box(m_graphics);
            // A zero component rejects the whole setScale call, and a negative factor rejects the
            // whole scaleBy call. The scale stays at one.
            box.setScale(new Vector3(2, 0, 1));
            box.scaleBy(new Vector3(2, 2, -1));
            Assert.Equal(Vector3.One, box.getScale());
            box.scaleBy(new Vector3(2, 3, 4));
            // scaleBy multiplies the current scale: one times (2, 3, 4) gives (2, 3, 4).
            Assert.Equal(new Vector3(2, 3, 4), box.getScale());

            // The missing file makes the call return false and keeps the previous filename.
            Assert.False(box.setTextureFilename(Path.Combine(Path.GetTempPath(), "no such texture.png")));
            Assert.Equal("", box.getTextureFilename());
        }

        [Fact]
        public void SceneSelectionIsClearedByAnIndexOutOfRangeAndByARemoval()
        {
            Scene scene = new Scene();
            Box first = new Box(m_graphics), second = new Box(m_graphics);
            scene.addBox(first);
            scene.addBox(second);
            // Adding the second box leaves the first box unselected.
            Assert.False(first.getSelectedStatus());

            // With two boxes, index 2 is out of range. It clears the selection instead of
            // throwing.
            scene.selectBox(2);
            Assert.Null(scene.getSelectedBox());
            Assert.False(second.getSelectedStatus());

            scene.selectBox(1);
            // Removing a different box still clears the selection, and the remaining box loses its
            // flag.
            scene.removeBox(first);
            Assert.False(scene.isBoxSelected());
            Assert.False(second.getSelectedStatus());
        }

        [Fact]
        public void LoadingAFileThatIsNotASavedSceneReturnsFalseAndKeepsTheScene()
        {
            Scene scene = new Scene();
            scene.addBox(new Box(m_graphics));
            string file = Path.GetTempFileName();
            // The four inputs are: well-formed XML that is not a saved scene, text that is not
            // XML, malformed XML, and a truncated document.
            foreach (string text in new[] { "<scene><box/></scene>", "not xml at all", "<3D scene/>", "<ArrayOfAnyType><anyType>" })
            {
                File.WriteAllText(file, text);
                Assert.False(scene.loadSceneFromXML(m_graphics, file));
                Assert.Equal(1, scene.numberOfBoxes());
                // The box added above counts as selected. A failed load keeps that selection as
                // well as the box.
                Assert.True(scene.isBoxSelected());
            }
            File.Delete(file);
        }

        [Fact]
        public void RayTriangleIntersectionHitsMissesAndIgnoresTrianglesBehind()
        {
            // The triangle lies in the z = 0 plane and contains the origin.
            Vector3 a = new Vector3(-1, -1, 0), b = new Vector3(1, -1, 0), c = new Vector3(0, 1, 0);
            float? distance;
            Ray ray = new Ray(new Vector3(0, 0, 5), new Vector3(0, 0, -1));
            Picking.RayIntersectsTriangle(ref ray, ref a, ref b, ref c, out distance);
            // From z = 5 straight down −Z, the hit is 5 units away.
            Assert.Equal(5f, distance.Value, 4);

            // At x = 2 the ray passes outside the triangle.
            ray = new Ray(new Vector3(2, 0, 5), new Vector3(0, 0, -1));
            Picking.RayIntersectsTriangle(ref ray, ref a, ref b, ref c, out distance);
            Assert.Null(distance);

            // This ray points away from the triangle, which lies behind its origin, so it reports
            // no hit.
            ray = new Ray(new Vector3(0, 0, 5), new Vector3(0, 0, 1));
            Picking.RayIntersectsTriangle(ref ray, ref a, ref b, ref c, out distance);
            Assert.Null(distance);
        }

        [Fact]
        public void ThePlaneIsNotHitByAParallelRayNorBehindTheCamera()
        {
            // Normal +Y with D = 0 is the plane y = 0.
            Plane floor = new Plane(new Vector4(0, 1, 0, 0));
            // This ray runs along X at height 1, parallel to the plane, so it never meets it.
            Ray ray = new Ray(new Vector3(0, 1, 0), new Vector3(1, 0, 0));
            float distance;
            Assert.False(Picking.PlaneIntersectRay(ref floor, ref ray, out distance));

            Camera camera = new Camera(m_graphics);
            // In the start view, pixel (640, 100) looks above the horizon. With an empty scene and
            // a dummy gizmo there is nothing to hit.
            Mouse.SetPosition(640, 100);
            int box, part;
            Vector3 point;
            Assert.False(new Picking(m_graphics).PerformPicking(camera.getProjectionMatrix(), camera.getViewMatrix(),
                new Scene(), new DummyGizmo(m_graphics), out box, out part, out point));
        }

        [Fact]
        public void PickingReturnsTheNearerOfABoxAndAGizmoPart()
        {
            Scene scene = new Scene();
            Box held = new Box(m_graphics), other = new Box(m_graphics);
            scene.addBox(held);
            scene.addBox(other);
            TranslationGizmo gizmo = new TranslationGizmo(m_graphics);
            gizmo.setUsedBox(held);
            Camera camera = new Camera(m_graphics);
            Picking picking = new Picking(m_graphics);
            // The pixel of (1, 0, 0): the middle of the X handle of the box at the origin.
            Mouse.SetPosition(764, 697);
            int box, part;
            Vector3 point;

            // At z = −1 the other box is further from the camera than the handle at z = 0. The
            // handle wins, and box −1 means no box.
            other.setTranslation(new Vector3(1, 0, -1));
            Assert.True(picking.PerformPicking(camera.getProjectionMatrix(), camera.getViewMatrix(), scene, gizmo, out box, out part, out point));
            Assert.Equal(-1, box);
            Assert.Equal(0, part);

            // At z = 2 the other box is nearer than the handle, so box index 1 is returned and
            // part −1 means no gizmo part.
            other.setTranslation(new Vector3(1, 0, 2));
            Assert.True(picking.PerformPicking(camera.getProjectionMatrix(), camera.getViewMatrix(), scene, gizmo, out box, out part, out point));
            Assert.Equal(1, box);
            Assert.Equal(-1, part);
        }

        [Fact]
        public void AModelWithoutThePickingTagThrows()
        {
            // cubeModel is static and shared by every box. Its tag is restored in the finally
            // block so later tests still find it.
            Model model = Box.cubeModel;
            object tag = model.Tag;
            model.Tag = null;
            try
            {
                Assert.Throws<InvalidOperationException>(() =>
                    Picking.RayIntersectsModel(new Ray(Vector3.Zero, Vector3.One), model, Matrix.Identity));
            }
            finally
            {
                model.Tag = tag;
            }
        }

        /// <summary>A translation, rotation or scale gizmo on a box at the origin, and its box.</summary>
        Gizmo GizmoOnBox(int kind, out Box box)
        {
            box = new Box(m_graphics);
            // Kind 0 selects translation, 1 rotation and 2 scale, matching the InlineData values
            // of the theories below.
            Gizmo gizmo = kind == 0 ? new TranslationGizmo(m_graphics)
                : kind == 1 ? (Gizmo)new RotationGizmo(m_graphics) : new ScaleGizmo(m_graphics);
            gizmo.setUsedBox(box);
            return gizmo;
        }

        /// <summary>
        /// Starts a drag on part 0 at (400, 300) and moves the mouse 100 right and 50 up. After one
        /// input pass it returns the box's matrix.
        /// </summary>
        Matrix BoxMatrixAfterDrag(Gizmo gizmo, Box box)
        {
            Mouse.SetPosition(400, 300);
            gizmo.startDrag(0);
            Mouse.SetPosition(500, 250);
            gizmo.handleMouseInput(new Camera(m_graphics).getViewProjectionMatrix());
            return box.getTransformMatrix();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void GizmoDragDiscardRestoresAndApplyReturnsOneUnexecutedCommand(int kind)
        {
            Box box;
            Gizmo gizmo = GizmoOnBox(kind, out box);
            Matrix start = box.getTransformMatrix();
            Assert.NotEqual(start, BoxMatrixAfterDrag(gizmo, box));
            gizmo.discardDrag();
            Assert.Equal(start, box.getTransformMatrix());

            Matrix dragged = BoxMatrixAfterDrag(gizmo, box);
            // applyDrag hands back the change as a command and puts the box back at its start,
            // leaving execution to the caller.
            Command command = gizmo.applyDrag();
            Assert.Equal(start, box.getTransformMatrix());
            // Once a drag has been applied there is nothing left to apply, so a second call
            // returns null.
            Assert.Null(gizmo.applyDrag());
            // Executing the command reproduces exactly the matrix the drag had shown.
            command.execute();
            Assert.Equal(dragged, box.getTransformMatrix());
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void GizmoStartDragOutOfRangeDoesNothing(int kind)
        {
            Box box;
            Gizmo gizmo = GizmoOnBox(kind, out box);
            Matrix start = box.getTransformMatrix();
            Mouse.SetPosition(400, 300);
            // Part indices 3 and −1 both start no drag, so the mouse move below leaves the box
            // untouched.
            gizmo.startDrag(3);
            gizmo.startDrag(-1);
            Mouse.SetPosition(500, 250);
            gizmo.handleMouseInput(new Camera(m_graphics).getViewProjectionMatrix());
            Assert.Equal(start, box.getTransformMatrix());
            Assert.Null(gizmo.applyDrag());
        }

        [Fact]
        public void CameraPitchIsClampedAtNinetyDegreesEachWayAndResetRestoresTheStart()
        {
            Camera camera = new Camera(m_graphics);
            Matrix start = camera.getViewMatrix();
            Vector3 above = new Vector3(0, 6.5f, 10), below = new Vector3(0, -3.5f, 10);
            // Resets the shared mouse state so buttons left pressed by earlier tests do not affect
            // this one.
            Mouse.m_state = new MouseState();
            foreach (int move in new[] { 10000, -20000 })
            {
                // The first pass records the position. The next pass sees a move of 10000 pixels
                // up, then 20000 pixels down, each far beyond a quarter turn.
                Mouse.SetPosition(0, 10000);
                camera.handleMouseInput();
                Mouse.m_state.RightButton = ButtonState.Pressed;
                Mouse.SetPosition(0, 10000 - move);
                camera.handleMouseInput();
                Mouse.m_state.RightButton = ButtonState.Released;
                // The two points lie 5 units above and below (0, 1.5, 10). Mapping one to (0, 0,
                // −5) means the camera there looks straight at it, so pitch stopped at exactly 90
                // degrees.
                Editor.Near(new Vector3(0, 0, -5), Vector3.Transform(move > 0 ? above : below, camera.getViewMatrix()));
            }

            camera.reset();
            Assert.Equal(start, camera.getViewMatrix());
        }

        [Fact]
        public void TextureManagerDoesNotCacheAFileThatIsNotAnImage()
        {
            TextureManager textures = new TextureManager(m_graphics);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not an image");
            // The file is not an image, so the manager returns null.
            Assert.Null(textures.getTexture(file));

            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(2, 2))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            // The same path now holds a real PNG and yields a texture, so the earlier failure was
            // not cached.
            Assert.NotNull(textures.getTexture(file));
            File.Delete(file);
        }
    }
}
