/*
 * Undoable texture change. The box's current filename is read at construction as the undo value.
 * Both directions go through setTextureFilename, which keeps the old path if the file does not
 * exist.
 */
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a texture command
    class TextureCommand : Command
    {
        private string m_newPath;
        private string m_oldPath;

        public TextureCommand(Box box, string filename) : 
            base(box) 
        {
            m_newPath = filename;
            m_oldPath = box.getTextureFilename();
        }

        public override void execute()
        {
            m_box.setTextureFilename(m_newPath);
        }

        public override void unexecute()
        {
            m_box.setTextureFilename(m_oldPath);
        }
    }
}
