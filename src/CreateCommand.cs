/*
 * Undoable addition of a box to a Scene. The selected box number is read at construction, so build
 * this command before the selection changes. Undo removes the box and reselects that number.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a create command
    class CreateCommand : Command
    {
        private Scene m_scene;
        private int m_previousSelectedBox;

        public CreateCommand(Box box, Scene scene) : 
            base(box) 
        {
            m_scene = scene;
            m_previousSelectedBox = m_scene.getSelectedBoxNumber();
        }

        public override void execute()
        {
            m_scene.addBox(m_box);
        }

        public override void unexecute()
        {
            m_scene.removeBox(m_box);
            m_scene.selectBox(m_previousSelectedBox);
        }
    }
}
