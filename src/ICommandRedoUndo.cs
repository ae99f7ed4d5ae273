/*
 * Declares an undo/redo history. CommandCapacity sets how many commands it keeps, and DoCommand
 * adds a newly run command. Undo and Redo move through the history, and the event reports changes
 * in the undo and redo state.
 */
using System.Collections.Generic;

namespace CMN_Command
{
    /// <summary>
    /// Undo/Redo
    /// </summary>
    public interface ICommandRedoUndo
    {
        event ChangeRedoUndoState ChangeRedoUndoStateEvent;

        RedoUndoQueueInfo RedoUndoQueueInfo { get; set; }

        int CommandCapacity
        {
            get;
            set;
        }

        /// <summary>
        /// 检查命令堆栈
        /// </summary>
        void CheckCommandStack();

        void ClearCommand();

        void DoCommand(ICommand cmd);

        void DoChangeRedoUndoState();
        /// <summary>
        /// Takes a Stack&lt;ICommand&gt;, whose items enumerate newest first.
        /// </summary>
        void CopyRedoUndoCmds(Stack<ICommand> CommandList);

        bool IsCanRedo();

        bool IsCanUndo();

        bool IsDo();

        bool IsRedo();

        bool IsUndo();

        void Redo();

        ICommand RedoCommand();

        void Undo();

        ICommand UndoCommand();
    }
}
