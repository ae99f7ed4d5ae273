/*
 * Tests through a started center, as a caller uses it. Every center becomes the one that Send
 * reaches, so no two tests run at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CMN_Command;
using CMN_Export;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CMN_Command.Tests
{
    /// <summary>
    /// a command that writes "do name" or "undo name" into a log
    /// </summary>
    public class LogCommand : CMN_Command
    {
        /// <summary>
        /// TestCenter.CreateCommand rebuilds a LogCommand from this number.
        /// </summary>
        public const int CommandType = 7;

        public LogCommand() : this(null, "")
        {
        }

        /// <summary>
        /// Commands are undoable unless bCanUndo is false; tests pass false to get a command that
        /// stays outside undo.
        /// </summary>
        public LogCommand(List<string> log, string strName, bool bCanUndo = true)
        {
            m_nType = CommandType;
            m_IsCanUndo = bCanUndo;
            Log = log;
            Name = strName;
        }

        public List<string> Log { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// OnDo lets a test block, throw or signal from inside Do, after the log entry is written.
        /// </summary>
        public Action OnDo { get; set; }
        public int ThreadId { get; private set; }

        public override void Do()
        {
            // This records the thread Do ran on; the first test checks that it differs from the
            // test's own thread.
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            Log.Add("do " + Name);
            if (OnDo != null)
            {
                OnDo();
            }
        }

        public override void Undo()
        {
            Log.Add("undo " + Name);
        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {
            // Name is written after the base part and read back in the same order, so a rebuilt
            // command keeps its name.
            base.Serialize(formatter, stream);
            formatter.Serialize(stream, Name);
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            base.Deserialize(formatter, stream);
            Name = (string)formatter.Deserialize(stream);
        }
    }

    public class TestCenter : CMN_CommandCenter
    {
        /// <summary>
        /// One log is shared by the pre and post hooks and by every LogCommand made through this
        /// center, so the tests see the full order in one list.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public override void PreExcute(ICommand cmd)
        {
            Log.Add("pre " + Name(cmd));
        }

        public override void PostExcute(ICommand cmd)
        {
            Log.Add("post " + Name(cmd));
        }

        public override ICommand CreateCommand(int nType)
        {
            // A rebuilt command logs into this center's Log and has an empty name until
            // Deserialize sets it.
            return nType == LogCommand.CommandType ? new LogCommand(Log, "") : null;
        }

        private static string Name(ICommand cmd)
        {
            LogCommand logCmd = cmd as LogCommand;
            // Anything that is not a LogCommand is logged as "compose", which shows where a
            // composite ran.
            return logCmd != null ? logCmd.Name : "compose";
        }
    }

    public class CountingExportCenter : IExportCenter
    {
        public int Stops { get; private set; }

        public void Stop()
        {
            Stops++;
        }
    }

    public class TypeRule : ICommandRule
    {
        public int RefusedType { get; set; }

        public bool CheckCommand(ICommand cmd)
        {
            // This refuses every command whose Type equals RefusedType, which is 0 unless set.
            return cmd.Type != RefusedType;
        }
    }

    public class CommandCenterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh, started center.
        /// Each report is recorded and releases m_Runs once for WaitRuns.
        /// </summary>
        public CommandCenterTests()
        {
            m_Center.ExportCenter = m_Export;
            m_Center.DiagnoseCommand = cmd =>
            {
                m_Diagnosed.Add(cmd);
                m_Runs.Release();
            };
            m_Center.ExceptionCallback = ex => m_Failures.Add(ex.Message);
            m_Center.Start();
        }

        public void Dispose()
        {
            // Dispose stops the center again even when a test already stopped it.
            m_Center.Stop();
        }

        [Fact]
        public void CommandsRunInOrderOnTheCenterThreadBetweenPreAndPostExcute()
        {
            LogCommand a = Send("a");
            Send("b");
            WaitRuns(2);

            Assert.Equal(new[] { "pre a", "do a", "post a", "pre b", "do b", "post b" }, m_Center.Log);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, a.ThreadId);
            m_Center.Stop();
            // After the first Stop, the export center has been stopped exactly once.
            Assert.Equal(1, m_Export.Stops);

            // "queued" goes to the idle, unstarted center, and ClearCommand is expected to leave
            // nothing to take.
            TestCenter idle = new TestCenter();
            Send("queued");
            idle.ClearCommand();
            Assert.Null(idle.GetCommand());
        }

        [Fact]
        public void StoppedCenterRunsAgainAfterStartWithOneThread()
        {
            ManualResetEventSlim started = new ManualResetEventSlim();
            // The busy command sleeps 200 ms, so Stop arrives while it is running. The test still
            // expects its report and a single export stop.
            Send("busy", true, () => { started.Set(); Thread.Sleep(200); });
            Assert.True(started.Wait(5000));
            m_Center.Stop();
            WaitRuns(1);
            Assert.Equal(1, m_Export.Stops);
            m_Center.Start();
            Send("a");
            WaitRuns(1);
            Send("b");
            WaitRuns(1);

            ManualResetEventSlim gate = new ManualResetEventSlim();
            Thread worker = null;
            started.Reset();
            // The stuck command blocks on the gate. The test expects Stop to end that thread
            // within 5 s, and the finally opens the gate in any case.
            Send("stuck", true, () => { worker = Thread.CurrentThread; started.Set(); gate.Wait(); });
            Assert.True(started.Wait(5000));
            m_Center.Stop();
            try
            {
                Assert.True(worker.Join(5000), "the stopped center's thread still runs");
            }
            finally
            {
                gate.Set();
            }
            m_Center.Start();
            Send("c");
            // Two reports are awaited here, one for stuck and one for c.
            WaitRuns(2);
            Assert.Equal(new[] { "do busy", "do a", "do b", "do stuck", "do c" }, Runs());
        }

        [Fact]
        public void UndoAndRedoGoThroughTheHistory()
        {
            Send("a");
            Send("b");
            WaitRuns(2);
            Assert.True(m_Center.IsCanUndo);
            Assert.False(m_Center.IsCanRedo);

            // Undo takes back the last command, b, and makes redo possible.
            m_Center.Undo();
            WaitRuns(1);
            Assert.Equal("undo b", m_Center.Log.Last());
            Assert.True(m_Center.IsCanRedo);

            m_Center.Redo();
            WaitRuns(1);
            Assert.Equal("do b", m_Center.Log.Last());
            Assert.False(m_Center.IsCanRedo);

            // After b is undone, sending c clears the redo step. The two undos then take back c
            // and a, leaving nothing to undo.
            m_Center.Undo();
            WaitRuns(1);
            Send("c");
            WaitRuns(1);
            Assert.False(m_Center.IsCanRedo);
            m_Center.Undo();
            WaitRuns(1);
            m_Center.Undo();
            WaitRuns(1);
            Assert.Equal(new[] { "do a", "do b", "undo b", "do b", "undo b", "do c", "undo c", "undo a" }, Runs());
            Assert.False(m_Center.IsCanUndo);
        }

        [Fact]
        public void ComposedCommandsAreOneUndoStep()
        {
            CMN_Command_Compose_Begin.Send();
            Send("a");
            // The non-undoable n is sent inside the group. WaitRuns(2) expects it to be reported
            // apart from the composite, and it runs after a and b.
            Send("n", false);
            Send("b");
            CMN_Command_Compose_End.Send();
            WaitRuns(2);
            Assert.Equal(new[] { "do a", "do b", "do n" }, Runs());

            // One Undo reverses the whole group in reverse order, b and then a.
            m_Center.Undo();
            WaitRuns(1);
            Assert.Equal(new[] { "undo b", "undo a" }, Runs().Skip(3));
            Assert.False(m_Center.IsCanUndo);

            m_Center.Log.Clear();
            // With CanUndo and Priority, n is expected to run before a and b.
            CMN_Command_Compose_Begin.Send(CommandCollectType.CanUndo, CommandSendMode.Priority);
            Send("a");
            Send("n", false);
            Send("b");
            CMN_Command_Compose_End.Send();
            WaitRuns(2);
            Assert.Equal(new[] { "do n", "do a", "do b" }, Runs());
        }

        [Fact]
        public void FailuresReachTheExceptionCallback()
        {
            // A thrown exception and one reported through CMN_ExceptionMonitor both reach the
            // callback. Both commands are still reported, in the order they were sent.
            LogCommand thrower = Send("throws", true, () => { throw new InvalidOperationException("boom"); });
            WaitRuns(1);
            LogCommand reporter = Send("reports", true, () => CMN_ExceptionMonitor.AddException(new Exception("noted")));
            WaitRuns(1);

            Assert.Equal(2, m_Failures.Count);
            Assert.Equal("boom", m_Failures[0]);
            Assert.Contains("noted", m_Failures[1]);
            Assert.Equal(new ICommand[] { thrower, reporter }, m_Diagnosed);
        }

        [Fact]
        public void HistoryKeepsCapacityRestoresStateAndReportsChanges()
        {
            List<string> log = new List<string>();
            ICommand a = new LogCommand(log, "a");
            ICommand b = new LogCommand(log, "b");
            ICommand c = new LogCommand(log, "c");
            CMN_CommandRedoUndo history = new CMN_CommandRedoUndo();
            // With capacity 2, the third DoCommand keeps the count at 2. Each event gives
            // count,index: 1,-1 then 2,-1 twice, then 2,0 after undoing c.
            history.CommandCapacity = 2;
            List<string> states = new List<string>();
            history.ChangeRedoUndoStateEvent += (nCount, nIndex) => states.Add(nCount + "," + nIndex);

            history.DoCommand(a);
            history.DoCommand(b);
            history.DoCommand(c);
            Assert.Same(c, history.UndoCommand());
            Assert.Equal(new[] { "1,-1", "2,-1", "2,-1", "2,0" }, states);

            CMN_CommandRedoUndo restored = new CMN_CommandRedoUndo();
            // Copying RedoUndoQueueInfo brings c's undone state across. Redo returns c, and undo
            // then yields c and b; a, dropped by the capacity, gives null.
            restored.RedoUndoQueueInfo = history.RedoUndoQueueInfo;
            Assert.Same(c, restored.RedoCommand());
            Assert.Same(c, restored.UndoCommand());
            Assert.Same(b, restored.UndoCommand());
            Assert.Null(restored.UndoCommand());
        }

        [Fact]
        public void ComposeIsReadBackThroughCreateCommand()
        {
            CMN_Command_Compose compose = new CMN_Command_Compose();
            compose.CommandList.Add(new LogCommand(m_Center.Log, "x"));
            compose.CommandList.Add(new LogCommand(m_Center.Log, "y"));
            IFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            // The names come back because each LogCommand writes its Name, and type 7 is rebuilt
            // by TestCenter.CreateCommand.
            compose.Serialize(formatter, stream);

            stream.Position = 0;
            CMN_Command_Compose readBack = new CMN_Command_Compose();
            readBack.Deserialize(formatter, stream);
            Assert.Equal(new[] { "x", "y" }, readBack.CommandList.Cast<LogCommand>().Select(cmd => cmd.Name));
        }

        [Fact]
        public void RulesKeepRefusedCommandsOut()
        {
            // The rule refuses type 8, so only "allowed" is reported. After ClearCommandRule, the
            // same command runs.
            m_Center.AddCommandRule(new TypeRule { RefusedType = 8 });
            new LogCommand(m_Center.Log, "refused") { Type = 8 }.Send();
            Send("allowed");
            WaitRuns(1);
            Assert.Equal(new[] { "do allowed" }, Runs());

            m_Center.ClearCommandRule();
            new LogCommand(m_Center.Log, "refused") { Type = 8 }.Send();
            WaitRuns(1);
            Assert.Equal("do refused", Runs().Last());
        }

        [Fact]
        public void RecordedMacroIsWrittenAndReadBack()
        {
            m_Center.CommandMacro.RecordBegin();
            Send("a");
            Send("b");
            WaitRuns(2);
            // Undoing b during recording removes it from the macro, and the Redo adds it back
            // before RecordEnd.
            m_Center.Undo();
            WaitRuns(1);
            Assert.Equal(new[] { "a" }, MacroNames(m_Center));
            m_Center.Redo();
            WaitRuns(1);
            m_Center.CommandMacro.RecordEnd();

            // GetTempFileName creates an empty file, which WriteMacro then writes over.
            string strMacroFile = Path.GetTempFileName();
            try
            {
                Assert.True(m_Center.CommandMacro.WriteMacro(strMacroFile));
                TestCenter reader = new TestCenter();
                Assert.True(reader.CommandMacro.ReadMacro(strMacroFile));
                Assert.Equal(new[] { "a", "b" }, MacroNames(reader));
                // Every read-back command is expected to be undoable.
                Assert.All(reader.CommandMacro.GetMacroCommands(), cmd => Assert.True(cmd.IsCanUndo));
            }
            finally
            {
                File.Delete(strMacroFile);
            }
        }

        private LogCommand Send(string strName, bool bCanUndo = true, Action onDo = null)
        {
            LogCommand cmd = new LogCommand(m_Center.Log, strName, bCanUndo);
            // OnDo is set before Send, so it is in place when Do runs on the center's thread.
            cmd.OnDo = onDo;
            cmd.Send();
            return cmd;
        }

        private void WaitRuns(int nRuns)
        {
            for (int i = 0; i < nRuns; i++)
            {
                // Each run gets up to 5000 ms before the test fails.
                Assert.True(m_Runs.Wait(5000), "the center did not run in time");
            }
        }

        private List<string> Runs()
        {
            // Only the do and undo entries are kept; the pre and post entries are dropped.
            return m_Center.Log.Where(s => s.StartsWith("do ") || s.StartsWith("undo ")).ToList();
        }

        private static IEnumerable<string> MacroNames(ICommandCenter center)
        {
            return center.CommandMacro.GetMacroCommands().Cast<LogCommand>().Select(cmd => cmd.Name).ToList();
        }

        private readonly TestCenter m_Center = new TestCenter();
        private readonly CountingExportCenter m_Export = new CountingExportCenter();
        private readonly SemaphoreSlim m_Runs = new SemaphoreSlim(0);
        private readonly List<ICommand> m_Diagnosed = new List<ICommand>();
        private readonly List<string> m_Failures = new List<string>();
    }
}
