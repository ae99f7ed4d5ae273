/*
 * Keeps the undo history as a stack of executed commands, newest on top, with a cursor
 * m_nCurrentCmdIndex that counts how far the user has undone. A value of -1 means nothing is
 * undone, and a value of i means the commands at positions 0 through i from the top are undone.
 * Undo and Redo only set a request flag. The worker then calls UndoCommand or RedoCommand to move
 * the cursor, get the command to run and reset the flag. Recording a new command discards the
 * undone ones and, at capacity, the oldest, and listeners are told the count and cursor after each
 * change.
 */
namespace CMN_Command
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Receives the history size and the cursor, which is -1 when nothing is undone.
    /// </summary>
    public delegate void ChangeRedoUndoState(int _Count, int _CurIndex);
    /// <summary>
    /// Redo Undo implementation
    /// </summary>
    public class CMN_CommandRedoUndo : ICommandRedoUndo
    {
        public enum ExcuteFlag
        {
            Do,
            Undo,
            Redo
        }
        public event ChangeRedoUndoState ChangeRedoUndoStateEvent = null;
        public void DoChangeRedoUndoState()
        {
            if (ChangeRedoUndoStateEvent != null)
            {
                ChangeRedoUndoStateEvent(m_StackRedoUndoCmds.Count, m_nCurrentCmdIndex);
            }
        }

        public CMN_CommandRedoUndo()
        {
            m_ObjSync = new object();
            m_StackRedoUndoCmds = new Stack<ICommand>(m_nCapacity);
        }

        ~CMN_CommandRedoUndo ()
        {
        }

        public virtual void Dispose()
        {
        }
        #region ICommandRedoUndo Members
        /// <summary>
        /// do a command so far
        /// </summary>
        /// <param name="cmd">command to undo</param>
        public void DoCommand(ICommand cmd)
        {
            lock (m_ObjSync)
            {
                CheckCommandStack();
                m_StackRedoUndoCmds.Push(cmd);
                DoChangeRedoUndoState();
            }
        }

        /// <summary>
        /// get a command which should be excute to redo
        /// </summary>
        /// <returns></returns>
        public ICommand RedoCommand()
        {
            ICommand cmd = null;
            lock (m_ObjSync)
            {
                int StackCount = m_StackRedoUndoCmds.Count;

                // Redo is possible while the cursor is 0 or more, and the command at the cursor
                // position is the one undone last. With stack [C, B, A] and C and B undone, the
                // cursor is 1, so B is returned and the cursor drops to 0.
                if (m_nCurrentCmdIndex < StackCount && m_nCurrentCmdIndex > -1 && StackCount > 0)
                {
                    Stack<ICommand>.Enumerator PopEnumerator = m_StackRedoUndoCmds.GetEnumerator();
                    // The loop calls MoveNext cursor+1 times, which leaves Current at the cursor
                    // position counted from the top.
                    for (int i = -1; i++ < m_nCurrentCmdIndex; )
                    {
                        PopEnumerator.MoveNext();
                    }
                    m_nCurrentCmdIndex--;
                    cmd = PopEnumerator.Current;
                }
            }
            // The request flag is reset and listeners are notified even when no command was
            // available.
            m_ExcuteFlag = ExcuteFlag.Do;
            DoChangeRedoUndoState();
            return cmd;
        }

        /// <summary>
        /// get a command which should be excute to undo
        /// </summary>
        /// <returns></returns>
        public ICommand UndoCommand()
        {
            ICommand cmd = null;
            lock (m_ObjSync)
            {
                int StackCount = m_StackRedoUndoCmds.Count;
                // Undo is possible while some command below the cursor is not undone yet. The
                // cursor advances first, so the first undo on [C, B, A] sets it to 0 and returns
                // C.
                if (m_nCurrentCmdIndex < StackCount - 1 && StackCount > 0)
                {
                    m_nCurrentCmdIndex++;
                    Stack<ICommand>.Enumerator PopEnumerator = m_StackRedoUndoCmds.GetEnumerator();
                    for (int i = -1; i++ < m_nCurrentCmdIndex; )
                    {
                        PopEnumerator.MoveNext();
                    }
                    cmd = PopEnumerator.Current;
                }
            }
            m_ExcuteFlag = ExcuteFlag.Do;
            DoChangeRedoUndoState();
            return cmd;
        }

        /// <summary>
        /// Check command stack
        /// </summary>
        public void CheckCommandStack()
        {
            // Recording a new command drops the redo branch. The cursor+1 undone commands on top
            // are popped (a cursor of 1 pops two), and the cursor returns to -1.
            if (m_nCurrentCmdIndex != -1)
            {
                while (m_nCurrentCmdIndex-- > -1)
                {
                    m_StackRedoUndoCmds.Pop();
                }
                m_nCurrentCmdIndex = -1;
            }

            //Remove expired command
            int nCount = m_StackRedoUndoCmds.Count;
            // At capacity the oldest command is dropped so that the push that follows keeps the
            // size at capacity. ToArray lists the stack top first, so pushing from index nCount-2
            // down to 0 rebuilds the stack in the same order without the bottom element; with
            // capacity 50 and 50 commands, 49 remain.
            if (nCount >= m_nCapacity)
            {
                //move the command pointer back
                ICommand[] arrCmd = m_StackRedoUndoCmds.ToArray();
                m_StackRedoUndoCmds.Clear();
                for (int i = nCount - 2; i >= 0; i--)
                {
                    m_StackRedoUndoCmds.Push(arrCmd[i]);
                }
            }
        }

        /// <summary>
        /// reset all information in the redo undo queue
        /// </summary>
        public void ClearCommand()
        {
            m_StackRedoUndoCmds.Clear();
            m_nCurrentCmdIndex = -1;
            DoChangeRedoUndoState();
        }

        /// <summary>
        /// make next excute be redo
        /// </summary>
        public void Redo()
        {
            m_ExcuteFlag = ExcuteFlag.Redo;
        }

        /// <summary>
        /// make next excute be undo
        /// </summary>
        public void Undo()
        {
            m_ExcuteFlag = ExcuteFlag.Undo;
        }

        public bool IsCanRedo()
        {
            int StackCount = m_StackRedoUndoCmds.Count;

            if (m_nCurrentCmdIndex < StackCount && m_nCurrentCmdIndex > -1 && StackCount > 0)
            {
                return true;
            }
            return false;
        }

        public bool IsCanUndo()
        {
            int StackCount = m_StackRedoUndoCmds.Count;
            if (m_nCurrentCmdIndex < StackCount - 1 && StackCount > 0)
            {
                return true;
            }
            return false;
        }

        public bool IsUndo()
        {
            return m_ExcuteFlag == ExcuteFlag.Undo;
        }

        public bool IsRedo()
        {
            return m_ExcuteFlag == ExcuteFlag.Redo;
        }

        public bool IsDo()
        {
            return m_ExcuteFlag == ExcuteFlag.Do;
        }

        /// <summary>
        /// command queue capacity
        /// </summary>
        public int CommandCapacity
        {
            get { return m_nCapacity; }
            set { m_nCapacity = value; }
        }

        public RedoUndoQueueInfo RedoUndoQueueInfo
        {
            get
            {
                // Returns a copy. ToArray lists top first, so pushing from the end back to the
                // start rebuilds the same order in a new stack that the caller can change without
                // touching the history.
                RedoUndoQueueInfo info = new RedoUndoQueueInfo();
                //reload sequence of redoundocmds
                ICommand[] arrCmd = m_StackRedoUndoCmds.ToArray();
                for (int i = arrCmd.GetLength(0) - 1; i >= 0; i--)
                {
                    info.CommandList.Push(arrCmd[i]);
                }
                info.CurCmdIndex = m_nCurrentCmdIndex;
                return info;
            }
            set
            {
                //reset command stack
                m_StackRedoUndoCmds.Clear();

                // Replaces the history with a copy of the given stack in the same order and takes
                // its cursor as given.
                ICommand[] arrCmd = value.CommandList.ToArray();
                for (int i = arrCmd.GetLength(0) - 1; i >= 0; i--)
                {
                    m_StackRedoUndoCmds.Push(arrCmd[i]);
                }
                m_nCurrentCmdIndex = value.CurCmdIndex;
                DoChangeRedoUndoState();
            }
        }
        /// <summary>
        /// only for compose command by copy command
        /// </summary>
        public void CopyRedoUndoCmds(Stack<ICommand> commandList)
        {
            // Appends the given commands oldest first, as if each had just been done, so every
            // push first drops any undone commands and applies the capacity limit.
            ICommand[] arrCmd = commandList.ToArray();
            for (int i = arrCmd.GetLength(0) - 1; i >= 0; i--)
            {
                CheckCommandStack();
                m_StackRedoUndoCmds.Push(arrCmd[i]);
            }
            DoChangeRedoUndoState();
        }

        #endregion

        #region member variable
        //Command History Queue Context. Variable
        private ExcuteFlag m_ExcuteFlag = ExcuteFlag.Do;
        private object m_ObjSync;
        //Two stack for redo undo used by the command queue
        private Stack<ICommand> m_StackRedoUndoCmds = null;
        /// <summary>
        /// Maximum history size kept by CheckCommandStack.
        /// </summary>
        private int m_nCapacity = 50;
        /// <summary>
        /// -1 means nothing is undone.
        /// </summary>
        private int m_nCurrentCmdIndex = -1;
        #endregion
    }
}
