/*
 * Draws three axis handles around a box and turns a mouse drag on one of them into a scale change
 * along that axis. startDrag records the axis, the box's starting scale and the cursor position.
 * Each handleMouseInput call recomputes the scale from that start and writes it to the box, so the
 * change shows live. applyDrag puts the starting scale back and returns a ScaleCommand holding the
 * final scale. discardDrag and lostFocus only restore the starting scale. The static loadResources
 * must run before rendering.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    // a scale gizmo
    class ScaleGizmo : Gizmo
    {
        // constants
        private const float m_dragFactor = 0.01f;

        // attributes
        private static Model m_scaleXModel = null;
        /// <summary>
        /// These static handle models and effects are shared by all scale gizmos and stay null
        /// until loadResources runs.
        /// </summary>
        private static Model m_scaleYModel = null;
        private static Model m_scaleZModel = null;
        private static Effect m_scaleXEffect = null;
        private static Effect m_scaleYEffect = null;
        private static Effect m_scaleZEffect = null;

        // dragging
        private bool m_dragging = false;
        /// <summary>
        /// -1 when no drag is active; otherwise 0, 1 or 2 for X, Y or Z, the same indices
        /// getGizmoPart uses.
        /// </summary>
        private int m_dragDirection = -1;
        /// <summary>
        /// Cursor position in window pixels when the drag started. Offsets are always measured from
        /// here, not from the previous frame.
        /// </summary>
        private Vector2 m_mouseStartPosition;
        /// <summary>
        /// Scale at drag start; applyDrag and discardDrag restore it.
        /// </summary>
        private Vector3 m_oldScale;
        /// <summary>
        /// Latest scale computed during the drag; it becomes the ScaleCommand's target.
        /// </summary>
        private Vector3 m_newScale;

        public ScaleGizmo(GraphicsDeviceManager graphics) : 
            base(graphics) {}

        /// <summary>
        /// Must run once before any ScaleGizmo renders. Each axis handle gets its own shader.
        /// </summary>
        public static void loadResources(ContentManager content)
        {
            m_scaleXModel = content.Load<Model>("Models\\scaleGizmoX");
            m_scaleYModel = content.Load<Model>("Models\\scaleGizmoY");
            m_scaleZModel = content.Load<Model>("Models\\scaleGizmoZ");
            m_scaleXEffect = content.Load<Effect>("Shader\\GizmoShaderX");
            m_scaleYEffect = content.Load<Effect>("Shader\\GizmoShaderY");
            m_scaleZEffect = content.Load<Effect>("Shader\\GizmoShaderZ");

            // set the shader
            foreach (ModelMesh mesh in m_scaleXModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_scaleXEffect;
            foreach (ModelMesh mesh in m_scaleYModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_scaleYEffect;
            foreach (ModelMesh mesh in m_scaleZModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_scaleZEffect;
        }

        // render
        public override void render(Matrix viewProj)
        {
            // Nothing is drawn without an attached box. The handles use the box's full transform,
            // so they follow its position, rotation and current scale, including the live scale
            // during a drag.
            if (m_box != null)
            {
                // calculate matrices
                Matrix boxMatrix = m_box.getTransformMatrix();
                Matrix worldViewProj = boxMatrix * viewProj;
                Matrix[] boneTransforms;

                // Each handle's absolute bone transforms are put in front of the
                // world-view-projection per mesh, as in Box.render.
                boneTransforms = new Matrix[m_scaleXModel.Bones.Count];
                m_scaleXModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
                foreach (ModelMesh mesh in m_scaleXModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);

                    mesh.Draw();
                }

                boneTransforms = new Matrix[m_scaleYModel.Bones.Count];
                m_scaleYModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
                foreach (ModelMesh mesh in m_scaleYModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);

                    mesh.Draw();
                }

                boneTransforms = new Matrix[m_scaleZModel.Bones.Count];
                m_scaleZModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
                foreach (ModelMesh mesh in m_scaleZModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);

                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Losing focus cancels any drag in progress before the base class handles the rest.
        /// </summary>
        public override void lostFocus()
        {
            discardDrag();

            base.lostFocus();
        }

        public override int getNumberOfGizmoParts()
        {
            return 3;
        }

        public override Model getGizmoPart(int index)
        {
            // Indices 0, 1 and 2 are the X, Y and Z handles; any other index gives null.
            switch (index)
            {
                case 0:
                    return m_scaleXModel;
                case 1:
                    return m_scaleYModel;
                case 2:
                    return m_scaleZModel;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts a drag only if none is active and the part is 0 to 2; other parts are ignored. It
        /// reads the box's scale, so a box must be attached.
        /// </summary>
        public override void startDrag(int gizmoPart)
        {
            // only one drag manipulation at a time
            if (m_dragging == false)
            {
                // check the gizmoPart
                if ((gizmoPart >= 0) && (gizmoPart <= 2))
                {
                    m_dragDirection = gizmoPart;
                    m_oldScale = m_box.getScale();
                    m_newScale = m_oldScale;

                    // get the cursor position
                    MouseState mState = Mouse.GetState();
                    // The cursor position in window pixels, the same space handleMouseInput
                    // measures in.
                    m_mouseStartPosition = new Vector2(mState.X, mState.Y);

                    // start dragging
                    m_dragging = true;
                }
            }
        }

        public override Command applyDrag()
        {
            if (m_dragging == true)
            {
                m_dragDirection = -1;

                // apply the change and create the command
                m_box.setScale(m_oldScale);
                // The box was first reset to its starting scale, so ScaleCommand's constructor
                // captures that as the undo value. The returned command must still be executed to
                // apply m_newScale.
                ScaleCommand command = new ScaleCommand(m_box, m_newScale);

                // Returns the drag state to neutral values once the command is built.
                m_oldScale = Vector3.One;
                m_newScale = Vector3.One;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;

                return command;
            }

            // No drag is active, so there is nothing to commit.
            return null;
        }

        /// <summary>
        /// Cancels an active drag by restoring the starting scale; no command is produced.
        /// </summary>
        public override void discardDrag()
        {
            if (m_dragging == true)
            {
                m_dragDirection = -1;

                // simply restore old values
                m_box.setScale(m_oldScale);

                m_oldScale = Vector3.One;
                m_newScale = Vector3.One;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;
            }
        }

        /// <summary>
        /// Does nothing unless a drag is active. Each call starts again from m_oldScale and uses
        /// the total cursor offset since startDrag, so changes never pile up across frames.
        /// </summary>
        public override void handleMouseInput(Matrix viewProjectionMatrix)
        {
            if (m_dragging == true)
            {
                // get the current mouse position
                MouseState mState = Mouse.GetState();
                // The offset is in pixels. Screen Y grows downward, so it is negated to match
                // projected coordinates, where Y grows upward.
                Vector2 mouseOffset = new Vector2(mState.X, mState.Y) - m_mouseStartPosition;
                // move origin
                mouseOffset.Y = -mouseOffset.Y;


                // initialize new scale
                m_newScale = m_oldScale;

                // The three cases differ only in which local axis and which scale component they
                // use.
                switch (m_dragDirection)
                {
                    case 0:
                        {
                            // get start and end point
                            Vector4 startPointVec4 = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
                            // The local origin and the tip of the unit X axis; W = 1 makes them
                            // points, so translation applies to them.
                            Vector4 endPointVec4 = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);

                            // transform the points to screen space
                            startPointVec4 = Vector4.Transform(startPointVec4, getTransformMatrix());
                            // Object space to world through getTransformMatrix, then on to clip
                            // space.
                            endPointVec4 = Vector4.Transform(endPointVec4, getTransformMatrix());

                            startPointVec4 = Vector4.Transform(startPointVec4, viewProjectionMatrix);
                            endPointVec4 = Vector4.Transform(endPointVec4, viewProjectionMatrix);

                            // translate into Vector2 needs homogenous divide
                            startPointVec4 /= startPointVec4.W;
                            // Dividing by W gives normalized device coordinates, which takes the
                            // perspective foreshortening of the axis into account.
                            endPointVec4 /= endPointVec4.W;

                            // calculate a direction in 2D (note that y is inverted)
                            Vector2 screenSpaceAxis = new Vector2(endPointVec4.X - startPointVec4.X, endPointVec4.Y - startPointVec4.Y);
                            // When the axis points straight at the camera, its projection
                            // collapses to a point. Horizontal is used instead so that Normalize
                            // does not divide by zero.
                            if (screenSpaceAxis.Length() == 0.0f)
                                screenSpaceAxis = new Vector2(1.0f, 0.0f);
                            screenSpaceAxis.Normalize();

                            // calculate the projection of the mouse movement along the screen space line
                            float projectionValue = Vector2.Dot(mouseOffset, screenSpaceAxis);
                            // The dot product gives the mouse movement along the projected axis in
                            // pixels, and each pixel changes the scale by m_dragFactor (0.01). For
                            // example, axis (0.6, 0.8) and a flipped offset of (50, 20) give 46,
                            // so X grows by 0.46.
                            m_newScale.X += projectionValue * m_dragFactor;
                            break;
                        }

                    case 1:
                        {
                            // get start and end point
                            Vector4 startPointVec4 = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
                            // Same steps as the X case, using the unit Y axis.
                            Vector4 endPointVec4 = new Vector4(0.0f, 1.0f, 0.0f, 1.0f);

                            // transform the points to screen space
                            startPointVec4 = Vector4.Transform(startPointVec4, getTransformMatrix());
                            endPointVec4 = Vector4.Transform(endPointVec4, getTransformMatrix());

                            startPointVec4 = Vector4.Transform(startPointVec4, viewProjectionMatrix);
                            endPointVec4 = Vector4.Transform(endPointVec4, viewProjectionMatrix);

                            // translate into Vector2 needs homogenous divide
                            startPointVec4 /= startPointVec4.W;
                            endPointVec4 /= endPointVec4.W;

                            // calculate a direction in 2D (note that y is inverted)
                            Vector2 screenSpaceAxis = new Vector2(endPointVec4.X - startPointVec4.X, endPointVec4.Y - startPointVec4.Y);
                            if (screenSpaceAxis.Length() == 0.0f)
                                screenSpaceAxis = new Vector2(1.0f, 0.0f);
                            screenSpaceAxis.Normalize();

                            // calculate the projection of the mouse movement along the screen space line
                            float projectionValue = Vector2.Dot(mouseOffset, screenSpaceAxis);
                            m_newScale.Y += projectionValue * m_dragFactor;
                            break;
                        }

                    case 2:
                        {

                            // get start and end point
                            Vector4 startPointVec4 = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
                            // Same steps as the X case, using the unit Z axis.
                            Vector4 endPointVec4 = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);

                            // transform the points to screen space
                            startPointVec4 = Vector4.Transform(startPointVec4, getTransformMatrix());
                            endPointVec4 = Vector4.Transform(endPointVec4, getTransformMatrix());

                            startPointVec4 = Vector4.Transform(startPointVec4, viewProjectionMatrix);
                            endPointVec4 = Vector4.Transform(endPointVec4, viewProjectionMatrix);

                            // translate into Vector2 needs homogenous divide
                            startPointVec4 /= startPointVec4.W;
                            endPointVec4 /= endPointVec4.W;

                            // calculate a direction in 2D (note that y is inverted)
                            Vector2 screenSpaceAxis = new Vector2(endPointVec4.X - startPointVec4.X, endPointVec4.Y - startPointVec4.Y);
                            if (screenSpaceAxis.Length() == 0.0f)
                                screenSpaceAxis = new Vector2(1.0f, 0.0f);
                            screenSpaceAxis.Normalize();

                            // calculate the projection of the mouse movement along the screen space line
                            float projectionValue = Vector2.Dot(mouseOffset, screenSpaceAxis);
                            m_newScale.Z += projectionValue * m_dragFactor;
                            break;
                        }
                }

                // do not scale to <= 0
                if (m_newScale.X <= 0.001f)
                    m_newScale.X = 0.001f;
                // These floors keep every component at 0.001 or more, so setScale, which ignores
                // non-positive values, always accepts the result. For example, X = 0.5 dragged 80
                // pixels backwards gives -0.3, which becomes 0.001.
                if (m_newScale.Y <= 0.001f)
                    m_newScale.Y = 0.001f;
                if (m_newScale.Z <= 0.001f)
                    m_newScale.Z = 0.001f;

                // Writes the live preview to the box; applyDrag later replaces it with an undoable
                // command.
                m_box.setScale(m_newScale);
            }
        }
    }
}
