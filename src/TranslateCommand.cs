/*
 * Undoable absolute move of a box. The current translation is read at construction as the undo
 * value, so build the command before moving the box.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a translation command
    class TranslateCommand : Command
    {
        private Vector3 m_translation;
        private Vector3 m_oldTranslation;

        public TranslateCommand(Box box, Vector3 translation) : 
            base(box) 
        {
            m_translation = translation;
            m_oldTranslation = m_box.getTranslation();
        }

        public override void execute()
        {
            m_box.setTranslation(m_translation);
        }

        public override void unexecute()
        {
            m_box.setTranslation(m_oldTranslation);
        }
    }
}
