namespace CMN_Command
{
    using System.Runtime.Serialization;
    using System.IO;

    public class CMN_Command : CMN_Command_Base
    {
        public CMN_Command()
        {
            
        }

        ~CMN_Command()
        {
        }

        public override void Dispose()
        {
        }

        #region ICommand Members

        //to implement the command excute
        public override void Do()
        {
        }

        //to implement the command undo
        public override void Undo()
        {
        }

        /// <summary>
        /// serialize the command to the stream
        /// </summary>
        /// <param name="formatter">format the command</param>
        /// <param name="stream">strea to return</param>
        public override void Serialize(IFormatter formatter, Stream stream)
        {
            formatter.Serialize(stream, m_nType);

            formatter.Serialize(stream, m_IsCanUndo);
            formatter.Serialize(stream, m_IsUndo);
        }

        /// <summary>
        /// deserialize the command from stream
        /// </summary>
        /// <param name="formatter">format the command</param>
        /// <param name="stream">stream to return</param>
        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            m_IsCanUndo = (bool)formatter.Deserialize(stream);
            m_IsUndo = (bool)formatter.Deserialize(stream);
        }
        #endregion
    }
}
