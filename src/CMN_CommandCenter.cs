/*
 * Queues commands from any thread and runs them one at a time on a single worker thread. Undoable
 * commands are kept in a redo/undo history and, while a macro is being recorded, in the macro as
 * well. AddCommand filters each command through the registered rules. Between a compose-begin and
 * a compose-end marker, it gathers commands into one composite that is queued as a unit. The
 * worker drains the queue, then serves a pending undo or redo request set by Undo or Redo, then
 * sleeps until a new command or a stop signal arrives. m_ObjSync guards the queues; Start must run
 * before anything executes, and Stop waits up to two seconds before aborting the thread.
 */
namespace CMN_Command
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Reflection;
    using log4net;
    using CMN_Export;

    /// <summary>
    /// a implementation of the command center interface
    /// </summary>
    public class CMN_CommandCenter : ICommandCenter
    {
        /// <summary>
        /// One logger for the class, used for the fatal entry when the worker catches an exception
        /// and for the warning when Stop has to abort the thread.
        /// </summary>
        private static readonly ILog m_log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CMN_CommandCenter()
        {
            // Init runs from the constructor, so a new center already owns its history and macro
            // objects. It is also registered as the static center that every command's Send posts
            // to, and each new instance replaces that registration.
            Init();
        }

        ~CMN_CommandCenter()
        {
        }

        public virtual void Dispose()
        {
        }

        #region ICommandCenter Members
        /// <summary>
        /// True between an accepted compose-begin marker and the compose-end marker that closes it.
        /// </summary>
        public bool IsConstructingComposeCommand
        {
            get
            {
                return !(m_CommandCompose == null);
            }
        }
        /// <summary>
        /// Creates fresh history and macro objects, so calling it again drops any recorded undo
        /// history and macro. Wiring the macro to this center lets it rebuild commands by type
        /// through CreateCommand when a macro file is read.
        /// </summary>
        public virtual void Init()
        {
            m_CommandRedoUndo = new CMN_CommandRedoUndo();
            m_CommandMacro = new CMN_CommandMacro();
            CMN_Command_Base.CommandCenter = this;
            m_CommandMacro.CommandCenter = this;
        }
        /// <summary>
        /// add a command to command center's command queue
        /// </summary>
        /// <param name="cmd"></param>
        public virtual void AddCommand(ICommand cmd)
        {
            // All of AddCommand runs under m_ObjSync, so the rule check, the compose bookkeeping
            // and the enqueue form one step relative to GetCommand and other senders.
            // CheckAddCommand takes the same lock again, which a monitor allows on the same
            // thread.
            lock (m_ObjSync)
            {
                CMN_Command_Compose_Begin beginCmd = cmd as CMN_Command_Compose_Begin;
                CMN_Command_Compose_End endCmd = cmd as CMN_Command_Compose_End;
                // The begin and end markers are consumed here and never enqueued, so their empty
                // Do and Undo never run. A begin opens a new composite whose undo flag and send
                // mode come from the marker; a composite still open at that point is discarded
                // along with its held commands.
                if (beginCmd != null)
                {
                    m_CommandCompose = new CMN_Command_Compose();
                    m_CommandCompose.IsCanUndo = beginCmd.IsCanUndo;
                    m_CommandCompose.Type = beginCmd.Type;
                    m_CommandList.Clear();
                }
                else if (endCmd != null)
                {
                    // The composite is queued first and the held commands after it, so commands
                    // whose undo flag did not match run right after the group, in the order they
                    // were sent. One Set is enough because the worker drains the queue on waking.
                    m_QueueCmd.Enqueue(m_CommandCompose);
                    foreach (ICommand curCmd in m_CommandList)
                    {
                        m_QueueCmd.Enqueue(curCmd);
                    }
                    m_EventAddCommand.Set();
                    m_CommandCompose = null;
                    m_CommandList.Clear();
                }
                else if(CheckAddCommand(cmd) == true)
                {
                    // Ordinary commands reach here only when every rule accepts them; a rejected
                    // command is dropped with no signal to the sender. While a composite is open,
                    // a command with the same undo flag joins the group and runs only when the
                    // group does.
                    if (m_CommandCompose != null)
                    {
                        if (cmd.IsCanUndo == m_CommandCompose.IsCanUndo)
                        {
                            m_CommandCompose.CommandList.Add(cmd);
                        }
                        else
                        {
                            // A command that does not match the group's undo flag is held until
                            // the end marker in Normal send mode. In any other mode it is queued
                            // at once and can run before the group it was sent inside.
                            if (m_CommandCompose.Type == (int)CommandSendMode.Normal)
                            {
                                m_CommandList.Add(cmd);
                            }
                            else
                            {
                                m_QueueCmd.Enqueue(cmd);
                                m_EventAddCommand.Set();
                            }
                        }
                    }
                    else
                    {
                        // With no composite open, the command is queued and the worker woken.
                        // Several Sets before the worker wakes collapse into one wake, and that
                        // wake drains everything queued.
                        m_QueueCmd.Enqueue(cmd);
                        m_EventAddCommand.Set();
                    }
                }
            }
        }

        /// <summary>
        /// clear the command queue in the command center
        /// </summary>
        public virtual void ClearCommand()
        {
            lock (m_ObjSync)
            {
                // Drops queued commands that have not started; the redo/undo history, an open
                // composite and its held commands are left as they are.
                m_QueueCmd.Clear();
            }
        }

        /// <summary>
        /// get a command from command queue for next process
        /// </summary>
        /// <returns></returns>
        public virtual ICommand GetCommand()
        {
            ICommand curCmd = null;
            lock (m_ObjSync)
            {
                // Returns null on an empty queue instead of blocking, and the worker treats that
                // as the end of a drain pass.
                if (m_QueueCmd.Count > 0)
                { 
                    curCmd =  m_QueueCmd.Dequeue();
                }
               
            }
            return curCmd;
        }

        /// <summary>
        /// The Pre/Post hooks, here and in their undo and redo forms, do nothing in this class and
        /// can be overridden. The worker and the composite helpers call them around every top-level
        /// command and every child of a composite.
        /// </summary>
        public virtual void PostExcute(ICommand cmd)
        {
        }

        /// <summary>
        /// The command's own Excute picks Do or Undo from its IsUndo flag, so the undo paths set
        /// that flag before calling this.
        /// </summary>
        public virtual void Excute(ICommand cmd)
        {
            cmd.Excute();
        }
        public virtual void PreExcute(ICommand cmd)
        {
        }

        public virtual void PostExcute_Redo(ICommand cmd)
        {
        }
        public virtual void PreExcute_Redo(ICommand cmd)
        {
        }
        public virtual void PostExcute_Undo(ICommand cmd)
        {
        }
        public virtual void PreExcute_Undo(ICommand cmd)
        {
        }

        public virtual void ComposeCommand(ICommand cmd)
        { 
        }
        /// <summary>
        /// start a thread to execute the command in the command queue
        /// </summary>
        public virtual void Start()
        {
            // A second Start while a worker exists does nothing.
            if (m_CmdThread == null)
            {
                m_bCmdThreadRun = true;
                // Both events are reset so that a kill or finish signal left from a previous run
                // cannot end the new worker at once or satisfy the next Stop early.
                m_EventKillCommand.Reset();
                m_EventFinishCommand.Reset();
                m_CmdThread = new Thread(new ThreadStart(Work_ExcuteCommand));
                // The worker takes the caller's UI culture so culture-dependent lookups made while
                // running commands match the starting thread.
                m_CmdThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                m_CmdThread.Start();
            }
        }

        /// <summary>
        /// stop the command thread
        /// </summary>
        public virtual void Stop()
        {
            // Clearing the run flag stops the drain loop between commands, and the kill event
            // wakes the worker if it is sleeping in WaitAny.
            if (m_CmdThread != null)
            {
                // Send a request to stop.
                m_bCmdThreadRun = false;
                m_EventKillCommand.Set();

                // Give the thread a chance to exit normally.
                bool success = m_EventFinishCommand.WaitOne(2000);
                // If the worker does not signal finish within 2000 ms, for example because a
                // command is still running, the thread is aborted. The warning is written after
                // the reference is cleared.
                if (success == false)
                {
                    m_CmdThread.Abort();
                }

                // Clearing the reference lets a later Start create a new worker and makes IsIdle
                // report true.
                m_CmdThread = null;

                if (success == false)
                {
                    if (m_log.IsWarnEnabled)
                        m_log.Warn("Command execution was not finished in 2 seconds, thread is stopped.");
                }
            }
        }
        
        /// <summary>
        /// a worked function: to excute the command in the commandqueue
        /// </summary>
        public virtual void Work_ExcuteCommand()
        {
            // Each pass drains the command queue, then serves at most one pending undo or redo,
            // then waits for a new command or a kill signal; m_bIdle is false only while something
            // is running. A pass that serves an undo or redo skips the wait and loops straight
            // back, so queued commands and further requests are picked up without a new signal.
            m_bIdle = true;
            ICommand cmdExcuting = null;
            do
            {
                try
                {
                    /*normal operations, do command*/
                    while (m_QueueCmd.Count > 0 && m_bCmdThreadRun == true)
                    {
                        // A pending undo or redo is served before further queued commands, and the
                        // queued ones resume on the next pass.
                        if (m_CommandRedoUndo.IsDo() == false)
                        {
                            break;
                        }
                        // The monitor is cleared before each command so that the exceptions read
                        // after it belong to that command alone.
                        CMN_ExceptionMonitor.ClearException();
                        cmdExcuting = GetCommand();  //get a command from commandqueue for execute
                        if (cmdExcuting == null)
                        {
                            break;
                        }
                        m_bIdle = false;

                        PreExcute(cmdExcuting);                        
                        ICommandCompose cmdCompose = cmdExcuting as ICommandCompose;

                        // A composite is run child by child through ExcuteDo so the hooks see each
                        // child. The composite's own Excute is not called, though the composite
                        // itself still passes through PreExcute and PostExcute.
                        if (cmdCompose != null)
                        {
                            ExcuteDo(cmdCompose);
                        }
                        else
                        {
                            Excute(cmdExcuting);
                        }

                        // Only undoable commands enter the history, and DoCommand first discards
                        // any undone commands that could still have been redone. Macro recording
                        // is likewise limited to undoable commands.
                        if (cmdExcuting.IsCanUndo == true)
                        {
                            m_CommandRedoUndo.DoCommand(cmdExcuting);

                            //macro operation
                            if (m_CommandMacro.IsRecord() == true)
                            {
                                m_CommandMacro.Record(cmdExcuting);
                            }
                        }

                        //to excute post operation
                        PostExcute(cmdExcuting);


                        m_bIdle = true;

                        // Exceptions reported to the monitor during the command, rather than
                        // thrown, are combined into one and passed to the callback. Input is
                        // unblocked first. Nothing is reported when no callback is set.
                        Exception ex = CMN_ExceptionMonitor.GetException(cmdExcuting);
                        if (ex != null && ExceptionCallback != null)
                        {
                            UnblockUserInput();
                            ExceptionCallback(ex);
                        }
                        // The diagnose callback receives every executed command, whether or not it
                        // reported exceptions.
                        if (DiagnoseCommand != null)
                        {
                            DiagnoseCommand(cmdExcuting);
                        }
                    }
                    /*command queue is empty, has undo operations or redo oprations in the queue*/
                    if (m_CommandRedoUndo.IsUndo())
                    {
                        // UndoCommand moves the history cursor one step and resets the request
                        // flag, so each Undo call undoes one command; a null result means nothing
                        // was left to undo.
                        CMN_ExceptionMonitor.ClearException();
                        ICommand cmdUndo = m_CommandRedoUndo.UndoCommand();
                        if (cmdUndo != null)
                        {
                            cmdExcuting = cmdUndo;
                            // From here the command runs with IsUndo set, which makes its Excute
                            // call Undo. The flag is cleared after PostExcute_Undo so that a later
                            // redo runs Do.
                            m_bIdle = false;

                            //Excute the command
                            cmdUndo.IsUndo = true;
                            PreExcute_Undo(cmdUndo);
                            ICommandCompose cmdCompose = cmdUndo as ICommandCompose;

                            // A composite is undone through ExcuteUndo, which walks its children
                            // from last to first.
                            if (cmdCompose != null)
                            {
                                ExcuteUndo(cmdCompose);
                            }
                            else
                            {
                                Excute(cmdUndo);
                            }

                            //macro operation
                            if (m_CommandMacro.IsRecord() == true)
                            {
                                // Undoing removes the command from the macro recording, so the
                                // macro keeps only commands that are still in effect.
                                m_CommandMacro.RecordUndo(cmdUndo);
                            }

                            //to excute post operation
                            PostExcute_Undo(cmdUndo);
                            cmdUndo.IsUndo = false;
                            m_bIdle = true;

                            Exception ex = CMN_ExceptionMonitor.GetException(cmdUndo);
                            if (ex != null && ExceptionCallback != null)
                            {
                                UnblockUserInput();
                                ExceptionCallback(ex);
                            }
                           if (DiagnoseCommand != null)
                            {
                                DiagnoseCommand(cmdExcuting);
                            }
                        }//end if (m_CommandRedoUndo.UndoCommand() != null)
                        // In a do-while, continue jumps to the loop condition and skips the wait,
                        // so a still-running worker goes straight to the next pass.
                        continue;
                    }
                    else if (m_CommandRedoUndo.IsRedo())
                    {
                        // Mirrors the undo branch but leaves IsUndo false, so Excute runs Do
                        // again. RedoCommand returns the most recently undone command and
                        // decrements the cursor.
                        CMN_ExceptionMonitor.ClearException();
                        ICommand cmdRedo = m_CommandRedoUndo.RedoCommand();
                        if (cmdRedo != null)
                        {
                            cmdExcuting = cmdRedo;
                            m_bIdle = false;

                            PreExcute_Redo(cmdRedo);

                            ICommandCompose cmdCompose = cmdRedo as ICommandCompose;

                            if (cmdCompose != null)
                            {
                                ExcuteRedo(cmdCompose);
                            }
                            else
                            {
                                Excute(cmdRedo);
                            }

                            //macro operation
                            if (m_CommandMacro.IsRecord() == true)
                            {
                                // Redoing puts the command back into the macro recording.
                                m_CommandMacro.RecordRedo(cmdRedo);
                            }

                            //to excute post operation
                            PostExcute_Redo(cmdRedo);
                            m_bIdle = true;

                            Exception ex = CMN_ExceptionMonitor.GetException(cmdRedo);
                            if (ex != null && ExceptionCallback != null)
                            {
                                UnblockUserInput();
                                ExceptionCallback(ex);
                            }
                            if (DiagnoseCommand != null)
                            {
                                DiagnoseCommand(cmdExcuting);
                            }
                        }//end if (m_CommandRedoUndo.RedoCommand() != null)
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown while running a command or a hook ends the pass, and it
                    // is logged and passed to the callback. cmdExcuting still holds the last
                    // command picked up, or null if none ever was, and that is what the diagnose
                    // callback receives.
                    UnblockUserInput();
                    if (m_log.IsFatalEnabled)
                        m_log.Fatal(ex);

                    m_bIdle = true;
                    if (ExceptionCallback != null)
                    {
                        ExceptionCallback(ex);
                    }
                    if (DiagnoseCommand != null)
                    {
                        DiagnoseCommand(cmdExcuting);
                    }
                }
                
                // Both events are auto-reset, so WaitAny consumes the signal it wakes on. A
                // command queued while the worker was busy has left the add event set, so the wait
                // returns at once.
                if (m_bCmdThreadRun == true)
                { 
                    // Wait for new command or stop.
                    WaitHandle[] waithandles = new WaitHandle[2];
                    waithandles[0] = m_EventAddCommand;
                    waithandles[1] = m_EventKillCommand;
                    int result = WaitHandle.WaitAny(waithandles);
                    // Index 1 is the kill event.
                    if (result == 1) // m_EventKillCommand.
                    {
                        m_bCmdThreadRun = false;
                    }
                }
                
                
            } while (m_bCmdThreadRun == true);
            // ExportCenter is stopped when the worker ends, and then finish is signalled so that
            // Stop's wait returns.
            ExportCenter.Stop();
            m_EventFinishCommand.Set();
        }

        /// <summary>
        /// These hooks do nothing here. Undo and Redo call the blocking one only when a step is
        /// available, and the worker calls the unblocking one before reporting an exception.
        /// </summary>
        protected virtual void BlockUserInputByRedoUndo()
        {
        }

        protected virtual void UnblockUserInput()
        {
        }

        /// <summary>
        /// Runs each child in list order with the plain hooks. The count is read once, so children
        /// added during the run are not executed.
        /// </summary>
        private void ExcuteDo(ICommandCompose cmdCompose)
        {
            int nSize = cmdCompose.CommandList.Count;
            for (int nIndex = 0; nIndex< nSize; nIndex ++)
            { 
                ICommand curCmd = cmdCompose.CommandList[nIndex];
                PreExcute(curCmd);
                Excute(curCmd);
                PostExcute(curCmd);
            }
        }

        /// <summary>
        /// Undoes the children from last to first, with IsUndo set around each child's hooks;
        /// children A, B, C are undone as C, B, A.
        /// </summary>
        private void ExcuteUndo(ICommandCompose cmdCompose)
        {
            int nSize = cmdCompose.CommandList.Count;
            for (int nIndex = nSize - 1; nIndex >= 0; nIndex --)
            {
                ICommand curCmd = cmdCompose.CommandList[nIndex];
                curCmd.IsUndo = true;
                PreExcute_Undo(curCmd);
                Excute(curCmd);
                PostExcute_Undo(curCmd);
                curCmd.IsUndo = false;
            }
        }

        /// <summary>
        /// Redoes the children in their original order, with IsUndo left false so each runs Do.
        /// </summary>
        private void ExcuteRedo(ICommandCompose cmdCompose)
        {
            int nSize = cmdCompose.CommandList.Count;
            for (int nIndex = 0; nIndex < nSize; nIndex++)
            {
                ICommand curCmd = cmdCompose.CommandList[nIndex];
                PreExcute_Redo(curCmd);
                Excute(curCmd);
                PostExcute_Redo(curCmd);
            }
        }

        /// <summary>
        /// add a command rule to commandrule queue for processing
        /// </summary>
        /// <param name="cmdRule"></param>
        public virtual void AddCommandRule(ICommandRule cmdRule)
        {
            // Rules are kept in the order added, and CheckAddCommand consults all of them for
            // every later AddCommand.
            lock (m_ObjSync)
            {
                m_QueueCmdRule.Enqueue(cmdRule);
            }
        }

        public virtual void ClearCommandRule()
        {
            lock (m_ObjSync)
            {
                m_QueueCmdRule.Clear();
            }
        }
        public ICommandMacro CommandMacro
        {
            get { return m_CommandMacro; }
            set { m_CommandMacro = value; }
        }
        /// <summary>
        /// Returns null here. Macro reading and composite deserialization call it to rebuild
        /// commands by type and then use the result, so a subclass must return a new command for
        /// each type those streams hold.
        /// </summary>
        public virtual ICommand CreateCommand(int nType)
        {
            return null;
        }

        public ICommandRedoUndo CommandRedoUndo
        {
            get { return m_CommandRedoUndo; }
            set { m_CommandRedoUndo = value; }
        }

        /// <summary>
        /// Reports whether the history has a command that can be undone, not whether an undo
        /// request is pending.
        /// </summary>
        public bool IsCanUndo
        {
            get
            {
                return m_CommandRedoUndo.IsCanUndo();
            }
        }

        public bool IsCanRedo
        {
            get
            {
                return m_CommandRedoUndo.IsCanRedo();
            }
        }
        
        /// <summary>
        /// Only records the request and wakes the worker; the undo itself runs on the worker thread
        /// once the queue is drained. Input is blocked only when there is something to undo, but
        /// the request flag is set either way.
        /// </summary>
        public void Undo()
        {
            lock (m_ObjSync)
            {
                if (m_CommandRedoUndo.IsCanUndo())
                {
                    BlockUserInputByRedoUndo();
                }
                m_CommandRedoUndo.Undo();
                m_EventAddCommand.Set();
            }
        }

        /// <summary>
        /// The redo counterpart of Undo. The history holds a single request flag, so a pending undo
        /// and a pending redo overwrite each other.
        /// </summary>
        public void Redo()
        {
            lock (m_ObjSync)
            {
                if (m_CommandRedoUndo.IsCanRedo())
                {
                    BlockUserInputByRedoUndo();
                }
                m_CommandRedoUndo.Redo();
                m_EventAddCommand.Set();
            }
        }
        #endregion

        /// <summary>
        /// Returns false at the first rule that rejects the command, and true when no rule does,
        /// including when no rules are registered.
        /// </summary>
        public virtual bool CheckAddCommand(ICommand cmd)
        {
            lock (m_ObjSync)
            {
                foreach (ICommandRule cmdRule in m_QueueCmdRule)
                {
                    if (cmdRule.CheckCommand(cmd) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Receives both the combined reported exceptions for a command and the exceptions thrown
        /// out of a worker pass.
        /// </summary>
        public ExceptionCallback ExceptionCallback { get; set; }

        /// <summary>
        /// True when there is no worker thread, or when the worker is between commands and the
        /// queue is empty.
        /// </summary>
        public bool IsIdle()
        {
            lock (m_ObjSync)
            {
                return m_CmdThread == null || (m_bIdle == true && m_QueueCmd.Count == 0);
            }
        }

        /// <summary>
        /// Combined with each command's own flag in CMN_Command_Base.IsAuditTrail, and both must be
        /// true.
        /// </summary>
        public bool IsAuditTrail { get; set; }
        /// <summary>
        /// Stopped by the worker thread as its last step before it signals finish.
        /// </summary>
        public IExportCenter ExportCenter { get; set; }
        public DiagnoseCommandCallback DiagnoseCommand { get; set; }

        /// <summary>
        /// Guards the command queue, the rule queue and the compose state kept by AddCommand.
        /// </summary>
        protected object m_ObjSync = new object();
        protected Queue<ICommand> m_QueueCmd = new Queue<ICommand>();
        protected Queue<ICommandRule> m_QueueCmdRule = new Queue<ICommandRule>();


        private Thread m_CmdThread;
        /// <summary>
        /// Volatile because Stop writes it on another thread while the worker reads it between
        /// commands.
        /// </summary>
        private volatile bool m_bCmdThreadRun;
        /// <summary>
        /// Set when commands are queued or an undo or redo is requested, to wake the worker.
        /// </summary>
        private EventWaitHandle m_EventAddCommand = new AutoResetEvent(false);
        /// <summary>
        /// Set by Stop to wake a worker sleeping in WaitAny.
        /// </summary>
        private EventWaitHandle m_EventKillCommand = new AutoResetEvent(false);
        /// <summary>
        /// Set by the worker as it exits; Stop waits on it.
        /// </summary>
        private EventWaitHandle m_EventFinishCommand = new AutoResetEvent(false);

        private ICommandRedoUndo m_CommandRedoUndo = null;
        private ICommandMacro m_CommandMacro = null;
        /// <summary>
        /// Non-null while a composite is open between its begin and end markers.
        /// </summary>
        private ICommandCompose m_CommandCompose = null;
        /// <summary>
        /// Commands sent inside an open Normal-mode composite whose undo flag differs from the
        /// group's; they are queued right after the composite.
        /// </summary>
        private List<ICommand> m_CommandList = new List<ICommand>();
        /// <summary>
        /// False only while the worker is running a command, an undo or a redo.
        /// </summary>
        private bool m_bIdle = true;
    }
}
