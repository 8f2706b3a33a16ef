/*
 * Lets the user move the selected box along one world axis by dragging one of three arrow models,
 * each drawn with its own shader at the box's position. loadResources must run once before
 * rendering, since the models and effects are static and shared by every instance. A drag runs in
 * a fixed order: startDrag records the box's translation and the mouse position, then
 * handleMouseInput recomputes the translation from the total mouse offset and writes it to the box
 * so it moves live. applyDrag then puts the box back and returns a TranslateCommand holding the
 * final translation, while discardDrag only puts it back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    class TranslationGizmo : Gizmo
    {
        #region Private members

        /// <summary>
        /// World units added per pixel of mouse movement along the on-screen axis: a 100 pixel drag
        /// moves the box 1.0 unit.
        /// </summary>
        private const float m_dragFactor = 0.01f;

        static private Model m_translationXModel;
        static private Model m_translationYModel;
        static private Model m_translationZModel;

        static private Effect m_translationXEffect;
        static private Effect m_translationYEffect;
        static private Effect m_translationZEffect;

        /// <summary>
        /// Drag state: m_dragDirection is -1 when idle and 0, 1 or 2 for X, Y or Z, and
        /// m_oldTranslation is the box translation the whole drag is measured from.
        /// </summary>
        private bool m_dragging = false;
        private int m_dragDirection = -1;
        private Vector2 m_mouseStartPosition;
        private Vector3 m_oldTranslation;
        private Vector3 m_newTranslation;

        #endregion

        #region Constructors + resource loading

        public TranslationGizmo(GraphicsDeviceManager graphics) : base(graphics) { }

        public static void loadResources(ContentManager content)
        {
            m_translationXModel = content.Load<Model>("Models\\translationGizmoX");
            m_translationYModel = content.Load<Model>("Models\\translationGizmoY");
            m_translationZModel = content.Load<Model>("Models\\translationGizmoZ");

            m_translationXEffect = content.Load<Effect>("Shader\\GizmoShaderX");
            m_translationYEffect = content.Load<Effect>("Shader\\GizmoShaderY");
            m_translationZEffect = content.Load<Effect>("Shader\\GizmoShaderZ");

            // Each mesh part gets its axis's shader in place of the loaded effect, so render only
            // has to set g_worldViewProj on it.
            foreach (ModelMesh mesh in m_translationXModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_translationXEffect;
            foreach (ModelMesh mesh in m_translationYModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_translationYEffect;
            foreach (ModelMesh mesh in m_translationZModel.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_translationZEffect;
        }

        #endregion

        #region Public methods

        public override void render(Matrix viewProj)
        {
            // With no box there is nothing to draw, because the gizmo takes its placement from the
            // box.
            if (m_box != null)
            {
                // The box transform without its rotation keeps the arrows along the world axes,
                // which are the axes handleMouseInput changes.
                Matrix matWorld = m_box.getTransformMatrixWithoutRotation();
                Matrix matWorldViewProj = matWorld * viewProj;

                // Each mesh is drawn with its bone's absolute transform applied before the box
                // world-view-projection matrix.
                Matrix[] transforms = new Matrix[m_translationXModel.Bones.Count];
                m_translationXModel.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in m_translationXModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(transforms[mesh.ParentBone.Index] * matWorldViewProj);
                    }
                    mesh.Draw();
                }
                transforms = new Matrix[m_translationYModel.Bones.Count];
                m_translationYModel.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in m_translationYModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(transforms[mesh.ParentBone.Index] * matWorldViewProj);
                    }
                    mesh.Draw();
                }
                transforms = new Matrix[m_translationZModel.Bones.Count];
                m_translationZModel.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in m_translationZModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(transforms[mesh.ParentBone.Index] * matWorldViewProj);
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Losing focus cancels any drag in progress, so the box returns to where the drag started.
        /// </summary>
        public override void lostFocus()
        {
            discardDrag();
            base.lostFocus();
        }

        public override int getNumberOfGizmoParts()
        {
            // Parts 0, 1 and 2 are the X, Y and Z arrows, the same indices getGizmoPart and
            // startDrag accept.
            return 3;
        }

        public override Model getGizmoPart(int index)
        {
            switch (index)
            {
                case 0:
                    return m_translationXModel;
                case 1:
                    return m_translationYModel;
                case 2:
                    return m_translationZModel;
                // Any index outside 0 to 2 gives null.
                default:
                    return null;
            }
        }

        public override void startDrag(int gizmoPart)
        {
            // A second start during a drag and indices outside 0 to 2 are ignored; m_box must be
            // set, since its translation is read here.
            if (!m_dragging && gizmoPart >= 0 && gizmoPart <= 2)
            {
                m_dragDirection = gizmoPart;
                m_oldTranslation = m_box.getTranslation();
                m_newTranslation = m_oldTranslation;
                MouseState currentMouseState = Mouse.GetState();
                m_mouseStartPosition = new Vector2(currentMouseState.X, currentMouseState.Y);
                m_dragging = true;
            }
        }

        public override Command applyDrag()
        {
            if (m_dragging)
            {
                m_dragDirection = -1;
                // The box is reset to its pre-drag translation, so it is at its start position
                // when the TranslateCommand carrying m_newTranslation is returned.
                m_box.setTranslation(m_oldTranslation);
                TranslateCommand cmd = new TranslateCommand(m_box, m_newTranslation);
                m_oldTranslation = Vector3.Zero;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;
                return cmd;
            }
            else
                return null;
        }

        public override void discardDrag()
        {
            if (m_dragging)
            {
                m_dragDirection = -1;
                m_box.setTranslation(m_oldTranslation);
                m_newTranslation = Vector3.Zero;
                m_oldTranslation = Vector3.Zero;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;
            }
        }

        public override void handleMouseInput(Matrix viewProjectionMatrix)
        {
            if (m_dragging)
            {
                MouseState currentMouseState = Mouse.GetState();
                // This is the total offset since startDrag, not a per-frame delta; Y is negated
                // because screen Y grows downward while projected Y grows upward.
                Vector2 mouseOffset = new Vector2(currentMouseState.X, currentMouseState.Y) - m_mouseStartPosition;
                mouseOffset.Y = -mouseOffset.Y;
                // Starting again from the saved translation on every call keeps repeated calls
                // from adding the same offset twice.
                m_newTranslation = m_oldTranslation;

                switch (m_dragDirection)
                {
                    case 0:
                        // The origin and a unit point on X go through the gizmo transform and
                        // viewProj, then are divided by W. Their difference is the axis direction
                        // on screen, and the dot product gives the pixels dragged along it.
                        // Example: the axis points right as (1,0) and the mouse moved 50 right and
                        // 20 up, giving (50,20). The dot product is 50, so X grows by 0.5.
                        Vector4 point1 = new Vector4(0, 0, 0, 1);
                        Vector4 point2 = new Vector4(1, 0, 0, 1);
                        point1 = Vector4.Transform(point1, getTransformMatrix());
                        point2 = Vector4.Transform(point2, getTransformMatrix());
                        point1 = Vector4.Transform(point1, viewProjectionMatrix);
                        point2 = Vector4.Transform(point2, viewProjectionMatrix);
                        point1 /= point1.W;
                        point2 /= point2.W;
                        Vector2 direction = new Vector2(point2.X - point1.X, point2.Y - point1.Y);
                        // An axis pointing straight at the camera projects to a single point;
                        // falling back to (1,0) avoids normalizing a zero-length vector.
                        if (direction.Length() == 0)
                            direction = new Vector2(1, 0);
                        direction.Normalize();
                        float draggedDistance = Vector2.Dot(mouseOffset, direction);
                        m_newTranslation.X += draggedDistance * m_dragFactor;
                        break;
                    // Same projection as the X case, using the unit point on Y.
                    case 1:
                        point1 = new Vector4(0, 0, 0, 1);
                        point2 = new Vector4(0, 1, 0, 1);
                        point1 = Vector4.Transform(point1, getTransformMatrix());
                        point2 = Vector4.Transform(point2, getTransformMatrix());
                        point1 = Vector4.Transform(point1, viewProjectionMatrix);
                        point2 = Vector4.Transform(point2, viewProjectionMatrix);
                        point1 /= point1.W;
                        point2 /= point2.W;
                        direction = new Vector2(point2.X - point1.X, point2.Y - point1.Y);
                        if (direction.Length() == 0)
                            direction = new Vector2(1, 0);
                        direction.Normalize();
                        draggedDistance = Vector2.Dot(mouseOffset, direction);
                        m_newTranslation.Y += draggedDistance * m_dragFactor;
                        break;
                    // Same projection again, using the unit point on Z.
                    case 2:
                        point1 = new Vector4(0, 0, 0, 1);
                        point2 = new Vector4(0, 0, 1, 1);
                        point1 = Vector4.Transform(point1, getTransformMatrix());
                        point2 = Vector4.Transform(point2, getTransformMatrix());
                        point1 = Vector4.Transform(point1, viewProjectionMatrix);
                        point2 = Vector4.Transform(point2, viewProjectionMatrix);
                        point1 /= point1.W;
                        point2 /= point2.W;
                        direction = new Vector2(point2.X - point1.X, point2.Y - point1.Y);
                        if (direction.Length() == 0)
                            direction = new Vector2(1, 0);
                        direction.Normalize();
                        draggedDistance = Vector2.Dot(mouseOffset, direction);
                        m_newTranslation.Z += draggedDistance * m_dragFactor;
                        break;
                    default:
                        break;
                }

                // Writing to the box on every call makes the box, and the gizmo that follows it in
                // render, move while the mouse is dragged.
                m_box.setTranslation(m_newTranslation);
            }
        }

        /// <summary>
        /// With no box the identity is used, so axis projection starts from the world origin.
        /// </summary>
        public override Matrix getTransformMatrix()
        {
            if (m_box != null)
                return m_box.getTransformMatrixWithoutRotation();
            else
                return Matrix.Identity;
        }

        #endregion
    }
}
