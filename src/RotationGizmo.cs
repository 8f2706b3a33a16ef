/*
 * Lets the user rotate the selected box about its X, Y or Z axis by dragging one of three ring
 * models. The models and their per-axis effects are static, loaded once by loadResources and
 * shared by every instance. During a drag, handleMouseInput writes a preview rotation straight
 * onto the box. applyDrag restores the starting rotation and returns a RotateCommand carrying the
 * dragged one, while discardDrag only restores the start.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    class RotationGizmo : Gizmo
    {
        private const float m_dragFactor = 0.0031415927f;

        private static Model m_rotationXModel;
        private static Model m_rotationYModel;
        private static Model m_rotationZModel;
        private static Effect m_rotationXEffect;
        private static Effect m_rotationYEffect;
        private static Effect m_rotationZEffect;

        private bool m_dragging = false;
        private int m_dragDirection = -1;
        private Vector2 m_mouseStartPosition;
        private Quaternion m_oldRotation;
        private Quaternion m_newRotation;

        public RotationGizmo(GraphicsDeviceManager graphics)
            : base(graphics)
        {
        }

        /// <summary>
        /// Must run before render or getGizmoPart, because both rely on these static models.
        /// </summary>
        public static void loadResources(ContentManager content)
        {
            m_rotationXModel = content.Load<Model>("Models/rotationGizmoX");
            m_rotationYModel = content.Load<Model>("Models/rotationGizmoY");
            m_rotationZModel = content.Load<Model>("Models/rotationGizmoZ");

            m_rotationXEffect = content.Load<Effect>("Shader/GizmoShaderX");
            m_rotationYEffect = content.Load<Effect>("Shader/GizmoShaderY");
            m_rotationZEffect = content.Load<Effect>("Shader/GizmoShaderZ");

            // Giving each model its own effect makes mesh.Effects in render return that axis's
            // shader, so setting g_worldViewProj there reaches the right effect.
            foreach (ModelMesh mesh in m_rotationXModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = m_rotationXEffect;
                }
            }

            foreach (ModelMesh mesh in m_rotationYModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = m_rotationYEffect;
                }
            }

            foreach (ModelMesh mesh in m_rotationZModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = m_rotationZEffect;
                }
            }
        }

        public override void render(Matrix viewProj)
        {
            if (m_box != null)
            {
                // Each ring is placed by its bone transform, then the box transform, then the
                // view-projection, so the gizmo moves and turns with the box.
                Matrix transform = m_box.getTransformMatrix();
                Matrix worldViewProj = transform * viewProj;

                // The same steps repeat for the Y and Z models below.
                Matrix[] primitiveMatrices = new Matrix[m_rotationXModel.Bones.Count];
                m_rotationXModel.CopyAbsoluteBoneTransformsTo(primitiveMatrices);

                foreach (ModelMesh mesh in m_rotationXModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(primitiveMatrices[mesh.ParentBone.Index] * worldViewProj);
                    }

                    mesh.Draw();
                }

                primitiveMatrices = new Matrix[m_rotationYModel.Bones.Count];
                m_rotationYModel.CopyAbsoluteBoneTransformsTo(primitiveMatrices);

                foreach (ModelMesh mesh in m_rotationYModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(primitiveMatrices[mesh.ParentBone.Index] * worldViewProj);
                    }

                    mesh.Draw();
                }

                primitiveMatrices = new Matrix[m_rotationZModel.Bones.Count];
                m_rotationZModel.CopyAbsoluteBoneTransformsTo(primitiveMatrices);

                foreach (ModelMesh mesh in m_rotationZModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.Parameters["g_worldViewProj"].SetValue(primitiveMatrices[mesh.ParentBone.Index] * worldViewProj);
                    }

                    mesh.Draw();
                }
            }
        }

        public override void lostFocus()
        {
            // The order matters: discardDrag needs m_box to restore the rotation, and
            // base.lostFocus sets m_box to null.
            discardDrag();
            base.lostFocus();
        }

        public override int getNumberOfGizmoParts()
        {
            return 3;
        }

        public override Model getGizmoPart(int index)
        {
            // Indexes 0, 1 and 2 match the X, Y and Z drag directions used by startDrag and
            // handleMouseInput; any other index yields null.
            switch (index)
            {
                case 0:
                    return m_rotationXModel;
                case 1:
                    return m_rotationYModel;
                case 2:
                    return m_rotationZModel;
                default:
                    return null;
            }
        }

        public override void startDrag(int gizmoPart)
        {
            // A second startDrag during a drag is ignored, which keeps the first axis and start
            // point.
            if (!m_dragging)
            {
                if (gizmoPart < 0 || gizmoPart > 2)
                    return;

                m_dragDirection = gizmoPart;
                // m_box must be set here. The starting rotation is kept so apply or discard can
                // restore it.
                m_oldRotation = m_box.getRotation();
                m_newRotation = m_oldRotation;

                MouseState mouseState = Mouse.GetState();
                m_mouseStartPosition = new Vector2(mouseState.X, mouseState.Y);
                m_dragging = true;
            }
        }

        public override Command applyDrag()
        {
            if (m_dragging)
            {
                m_dragDirection = -1;
                // The box goes back to its starting rotation before the command is built, so the
                // change is carried by the returned RotateCommand instead of being left on the
                // box.
                m_box.setRotation(m_oldRotation);
                RotateCommand rotCommand = new RotateCommand(m_box, m_newRotation);
                m_oldRotation = Quaternion.Identity;
                m_newRotation = Quaternion.Identity;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;
                return rotCommand;
            }
            // Returns null when no drag is active, so callers must check the result before using
            // it.
            return null;
        }

        public override void discardDrag()
        {
            if (m_dragging)
            {
                m_dragDirection = -1;
                m_box.setRotation(m_oldRotation);
                m_oldRotation = Quaternion.Identity;
                m_newRotation = Quaternion.Identity;
                m_mouseStartPosition = Vector2.Zero;
                m_dragging = false;
            }
        }

        public override void handleMouseInput(Matrix viewProjectionMatrix)
        {
            if (m_dragging)
            {
                MouseState mouseState = Mouse.GetState();
                // The offset is measured from where the drag began, and the rotation is rebuilt
                // from m_oldRotation on each call, so angles do not accumulate across frames.
                Vector2 mouseVector = new Vector2(mouseState.X, mouseState.Y) - m_mouseStartPosition;

                m_newRotation = m_oldRotation;

                Quaternion rot = Quaternion.Identity;
                // Moving right or up both increase the angle, because screen Y grows downward. For
                // example, 100 pixels right and 50 up gives (100, -50), a length of 150 and an
                // angle of 150 * 0.0031415927 ≈ 0.471 radians.
                float length = mouseVector.X - mouseVector.Y;

                switch (m_dragDirection)
                {
                    case 0:
                        rot = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), (length) * m_dragFactor);
                        break;
                    case 1:
                        rot = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (length) * m_dragFactor);
                        break;
                    case 2:
                        rot = Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), (length) * m_dragFactor);
                        break;
                }

                m_newRotation *= rot;
                // Normalizing keeps the product a unit quaternion before it is written to the box
                // as the live preview.
                m_newRotation.Normalize();
                m_box.setRotation(m_newRotation);
            }
        }
    }
}
