/*
 * Marker command that opens a composite in the command center. The center consumes it and copies
 * its undo flag and its Type, which carries the send mode, into a new composite, so its own Do,
 * Undo and serialization do nothing.
 */
namespace CMN_Command
{
	using System;
	using System.Runtime.Serialization;
	using System.IO;

    public enum CommandCollectType
    { 
        NoUndo =0,
        CanUndo = 1,
    }

	public sealed class CMN_Command_Compose_Begin : CMN_Command_Base
	{
		public CMN_Command_Compose_Begin()
		{
			m_IsCanUndo = false;
		}
		~CMN_Command_Compose_Begin ()
		{
		}

        /// <summary>
        /// With the defaults it opens an undoable group in Normal mode.
        /// </summary>
        public static void Send(CommandCollectType collectType = CommandCollectType.CanUndo, CommandSendMode sendMode = CommandSendMode.Normal)
        { 
            ICommand cmd = new CMN_Command_Compose_Begin();
            cmd.IsCanUndo = (collectType == CommandCollectType.CanUndo);
            cmd.Type = (int)sendMode;
            cmd.Send();
        }
		public override void Do()
		{
		}

		public override void Undo()
		{
		}

		public override void Serialize(IFormatter formatter, Stream stream)
		{
		}

		public override void Deserialize(IFormatter formatter, Stream stream)
		{
		}
	}
}
