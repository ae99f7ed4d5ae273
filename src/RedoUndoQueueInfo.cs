/*
 * Snapshot of the redo/undo history: the command stack, newest on top, and the cursor that counts
 * undone commands.
 */
using System.Collections.Generic;

namespace CMN_Command
{
    /// <summary>
    /// undo/redo command queue info
    /// </summary>
    public class RedoUndoQueueInfo
    {
        public Stack<ICommand> CommandList { set; get; }
        public int CurCmdIndex { set; get; }
        public RedoUndoQueueInfo()
        {
            CommandList = new Stack<ICommand>();
        }
    }
}
