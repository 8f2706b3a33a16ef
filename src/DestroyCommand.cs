/*
 * Wraps removing a box from a scene as an undoable command: execute removes the box, and unexecute
 * adds the same instance back.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    class DestroyCommand : Command
    {
        private Scene m_scene;

        public DestroyCommand(Box box, Scene scene)
            :base(box)
        {
            m_scene = scene;
        }

        public override void execute()
        {
            m_scene.removeBox(m_box);
        }

        public override void unexecute()
        {
            m_scene.addBox(m_box);
        }
    }
}
