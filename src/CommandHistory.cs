/*
 * Keeps a linear undo/redo list of commands, with a cursor on the last applied one. A new command
 * is executed and appended after any undone commands are dropped. Undo and redo move the cursor
 * and call unexecute or execute.
 */
using System.Collections;

namespace BoxEdit3D
{
    // represents the command history
    class CommandHistory
    {
        private ArrayList m_commandHistory = new ArrayList();
        /// <summary>
        /// Index of the last applied command; -1 means nothing is applied and undo is impossible.
        /// </summary>
        private int m_lastExecutedCommand = -1;

        public void executeAndAddCommand(Command command)
        {
            if (m_lastExecutedCommand != (m_commandHistory.Count - 1))
            {
                // Drops the redo tail. With 5 commands and the cursor at 2 after two undos,
                // RemoveRange(3, 2) removes indices 3 and 4.
                m_commandHistory.RemoveRange(m_lastExecutedCommand + 1, m_commandHistory.Count - 1 - m_lastExecutedCommand);
            }
            command.execute();
            m_commandHistory.Add(command);
            m_lastExecutedCommand = m_commandHistory.Count - 1;
        }

        public bool isUndoPossible()
        {
            return (m_lastExecutedCommand >= 0);
        }

        public bool isRedoPossible()
        {
            return (m_lastExecutedCommand < (m_commandHistory.Count - 1));
        }

        public void undoCommand()
        {
            if (isUndoPossible() == true)
            {
                ((Command) m_commandHistory[m_lastExecutedCommand]).unexecute();
                m_lastExecutedCommand--;
            }
        }

        public void redoCommand()
        {
            if (isRedoPossible() == true)
            {
                m_lastExecutedCommand++;
                ((Command) m_commandHistory[m_lastExecutedCommand]).execute();
            }
        }

        /// <summary>
        /// Forgets all commands without unexecuting them, so boxes keep their current state.
        /// </summary>
        public void ClearHistory()
        {
            m_commandHistory.Clear();
            m_lastExecutedCommand = -1;
        }
    }
}
