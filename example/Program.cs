/*
 * The caller's part, in one short program: its own center and command type, an export center and
 * an exception callback; then commands, undo, redo, a composite and a macro file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using CMN_Command;
using CMN_Export;

namespace CMN_Command_Example
{
    /// <summary>
    /// adds its amount to a value, and takes it back on undo
    /// </summary>
    public class AddValueCommand : CMN_Command.CMN_Command
    {
        /// <summary>
        /// ExampleCenter.CreateCommand matches this number to rebuild an AddValueCommand, for
        /// example when a macro file is read back.
        /// </summary>
        public const int CommandType = 1;
        /// <summary>
        /// Value is static, so every AddValueCommand adds to and subtracts from the same number. Do
        /// and Undo change it on the center's run, and Show reads it only after waiting for the
        /// runs.
        /// </summary>
        public static int Value = 0;

        public AddValueCommand()
        {
            m_nType = CommandType;
            m_IsCanUndo = true;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Do followed by Undo leaves Value where it was: with Value 3 and Amount 2, Do makes 5 and
        /// Undo makes 3 again.
        /// </summary>
        public override void Do()
        {
            Value += Amount;
        }

        public override void Undo()
        {
            Value -= Amount;
        }

        /// <summary>
        /// Amount is written after the base part, and Deserialize reads it in that same order.
        /// </summary>
        public override void Serialize(IFormatter formatter, Stream stream)
        {
            base.Serialize(formatter, stream);
            formatter.Serialize(stream, Amount);
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            base.Deserialize(formatter, stream);
            Amount = (int)formatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// the caller's center: it makes the caller's command types
    /// </summary>
    public class ExampleCenter : CMN_CommandCenter
    {
        public override ICommand CreateCommand(int nType)
        {
            // Any type other than 1 gives null. The new command's Amount stays 0 until it is set
            // or deserialized.
            return nType == AddValueCommand.CommandType ? new AddValueCommand() : null;
        }
    }

    public class ConsoleExportCenter : IExportCenter
    {
        public void Stop()
        {
            Console.WriteLine("export center stopped");
        }
    }

    public static class Program
    {
        public static int Main()
        {
            ExampleCenter center = new ExampleCenter();
            center.ExportCenter = new ConsoleExportCenter();
            center.ExceptionCallback = ex => Console.WriteLine("failure: " + ex.Message);
            // The semaphore starts at zero, and DiagnoseCommand releases it once per report, so
            // Show can wait for a given number of runs.
            SemaphoreSlim runs = new SemaphoreSlim(0);
            center.DiagnoseCommand = cmd => runs.Release();
            center.Start();

            // Once both runs are counted, Value is 0 + 1 + 2 = 3.
            Add(1);
            Add(2);
            Show(center, runs, 2, "sent 1 and 2");
            center.Undo();
            Show(center, runs, 1, "undo");
            center.Redo();
            Show(center, runs, 1, "redo");

            // Show expects a single report for the whole group of 10 and 20.
            CMN_Command_Compose_Begin.Send();
            Add(10);
            Add(20);
            CMN_Command_Compose_End.Send();
            Show(center, runs, 1, "composite of 10 and 20");

            center.CommandMacro.RecordBegin();
            Add(5);
            Add(7);
            // Show waits for both recorded runs before RecordEnd, so they have run by the time
            // recording ends.
            Show(center, runs, 2, "recorded 5 and 7");
            center.CommandMacro.RecordEnd();

            string strMacroFile = Path.Combine(Path.GetTempPath(), "cmn_command_example.macro");
            // This removes a file left over from an earlier run; File.Delete does not throw when
            // the file is absent.
            File.Delete(strMacroFile);
            Console.WriteLine("macro written: " + center.CommandMacro.WriteMacro(strMacroFile));
            // A second, unstarted center reads the file, and its CreateCommand rebuilds the
            // commands. The cast holds as long as the file holds only type 1.
            ExampleCenter reader = new ExampleCenter();
            Console.WriteLine("macro read: " + reader.CommandMacro.ReadMacro(strMacroFile));
            foreach (ICommand cmd in reader.CommandMacro.GetMacroCommands())
            {
                Console.WriteLine("  read command: add " + ((AddValueCommand)cmd).Amount);
            }
            File.Delete(strMacroFile);

            center.Stop();
            return 0;
        }

        private static void Add(int nAmount)
        {
            new AddValueCommand { Amount = nAmount }.Send();
        }

        private static void Show(ICommandCenter center, SemaphoreSlim runs, int nRuns, string strStep)
        {
            for (int i = 0; i < nRuns; i++)
            {
                // Each run gets up to 5000 ms, so waiting for 2 runs can take up to 10 s before
                // the TimeoutException names the step.
                if (runs.Wait(5000) == false)
                {
                    throw new TimeoutException(strStep);
                }
            }
            Console.WriteLine("{0}: value={1} IsCanUndo={2} IsCanRedo={3}",
                strStep, AddValueCommand.Value, center.IsCanUndo, center.IsCanRedo);
        }
    }
}
