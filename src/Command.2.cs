using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    // represents a command (abstract)
    abstract class Command
    {
        /// <summary>
        /// The box the command acts on; subclasses capture its prior state in their constructor.
        /// </summary>
        protected Box m_box;

        public Command(Box box) { m_box = box; }

        public abstract void execute();
        public abstract void unexecute();
    }
}
