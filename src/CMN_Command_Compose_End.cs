/*
 * Marker command that closes the open composite. The command center consumes it and queues the
 * composite followed by any held commands, so its own Do, Undo and serialization do nothing.
 */
namespace CMN_Command
{
	using System.Runtime.Serialization;
	using System.IO;

	public sealed class CMN_Command_Compose_End : CMN_Command_Base
	{
		public CMN_Command_Compose_End()
		{
			m_IsCanUndo = false;
		}

        ~CMN_Command_Compose_End()
		{
		}

        public static void Send()
        {
            ICommand cmd = new CMN_Command_Compose_End();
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
