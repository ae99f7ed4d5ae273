/*
 * Groups several commands into one history entry: Do runs the children in list order and Undo runs
 * them from last to first. It is serialized as a child count followed by each child's own data.
 * Each child is rebuilt by asking the static command center to create it from the type number read
 * before it.
 */
namespace CMN_Command
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.IO;

    // used to do mult-command
    public sealed class CMN_Command_Compose : CMN_Command_Base, ICommandCompose
    {
        public CMN_Command_Compose()
        {
            // Starts undoable; the command center replaces this with the flag from the begin
            // marker.
            m_IsCanUndo = true;
        }
        ~CMN_Command_Compose()
        {
        }
        public List<ICommand> CommandList
        {
            get { return m_CommandList; }
            set { m_CommandList = value; }
        }

        public override void Do()
        {
            int nSize = CommandList.Count;
            for (int i=0; i<nSize; i++)
            {
                ICommand cmd = CommandList[i];
                cmd.Do();
            }
        }

        public override void Undo()
        {
            int nSize = CommandList.Count;
            for (int i=nSize - 1; i>=0; i--)
            {
                ICommand cmd = CommandList[i];
                cmd.Undo();
            }
        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {
            int nCmdListSize = m_CommandList.Count;
            formatter.Serialize(stream, nCmdListSize);
            for (int i=0;i<nCmdListSize; i++)
            {
                ICommand cmd = m_CommandList[i];
                cmd.Serialize(formatter, stream);
            }
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            // Children are appended to any already in the list, and CreateCommand must return a
            // command for every type read.
            int nCmdListSize = (int)formatter.Deserialize(stream);
            for (int i = 0; i < nCmdListSize; i++)
            {
                int nCmdType = (int)formatter.Deserialize(stream);
                ICommand cmd = CommandCenter.CreateCommand(nCmdType);
                cmd.Deserialize(formatter, stream);
                m_CommandList.Add(cmd);
            }
        }

        private List<ICommand> m_CommandList = new List<ICommand>();
    }
}
