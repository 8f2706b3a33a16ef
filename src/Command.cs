namespace BoxEdit3D
{
    /// <summary>
    /// Base of the undo/redo commands; unexecute must restore exactly the state that execute
    /// changed, so the pair can be replayed in either order.
    /// </summary>
    abstract class Command
    {
        /**
         * The box the command works on
         */
        protected Box m_box;

        protected Command(Box box)
        {
            m_box = box;
        }

        /**
         * Applies the command
         */
        public abstract void execute();

        /**
         * Reverts the command
         */
        public abstract void unexecute();
    }
}
