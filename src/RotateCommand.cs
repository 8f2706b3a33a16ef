/*
 * Undoable absolute rotation of a box. The current rotation is read at construction as the undo
 * value, so build the command before rotating the box.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a rotation command
    class RotateCommand : Command
    {
        private Quaternion m_rotation;
        private Quaternion m_oldRotation;

        public RotateCommand(Box box, Quaternion rotation) : 
            base(box) 
        {
            m_rotation = rotation;
            m_oldRotation = m_box.getRotation();
        }

        public override void execute()
        {
            m_box.setRotation(m_rotation);
        }

        public override void unexecute()
        {
            m_box.setRotation(m_oldRotation);
        }
    }
}
