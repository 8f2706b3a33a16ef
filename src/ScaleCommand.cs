/*
 * Undoable absolute scale change. The old scale is read at construction, and both directions go
 * through setScale, which ignores vectors with any component <= 0.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a scale command
    class ScaleCommand : Command
    {
        private Vector3 m_scale;
        private Vector3 m_oldScale;

        public ScaleCommand(Box box, Vector3 scale) : 
            base(box) 
        {
            m_scale = scale;
            m_oldScale = m_box.getScale();
        }

        public override void execute()
        {
            m_box.setScale(m_scale);
        }

        public override void unexecute()
        {
            m_box.setScale(m_oldScale);
        }
    }
}
