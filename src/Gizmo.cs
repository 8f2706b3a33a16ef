/*
 * Base for manipulators attached to one box: a gizmo shows only while a box is set, and it draws
 * with that box's transform. A drag runs as startDrag on a part index, then repeated
 * handleMouseInput calls, then either applyDrag, which yields a Command, or discardDrag. lostFocus
 * detaches the box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    abstract class Gizmo
    {
        protected Box m_box;
        protected GraphicsDeviceManager m_graphics;

        public Gizmo(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;
        }

        public void setUsedBox(Box box)
        {
            m_box = box;
        }

        public virtual bool isVisible()
        {
            return !(m_box == null);
        }

        public virtual Matrix getTransformMatrix()
        {
            if (m_box != null)
                return m_box.getTransformMatrix();
            return Matrix.Identity;
        }

        public abstract void render(Matrix viewProj);

        public abstract void startDrag(int gizmoPart);

        public abstract Command applyDrag();

        public abstract void discardDrag();

        public virtual void lostFocus()
        {
            setUsedBox(null);
        }

        public abstract void handleMouseInput(Matrix viewProjectionMatrix);

        public abstract int getNumberOfGizmoParts();

        public abstract Model getGizmoPart(int index);
    }
}
