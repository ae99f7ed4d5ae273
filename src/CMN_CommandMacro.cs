namespace CMN_Command
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;

    #region CMN_CommandMacro
    /// <summary>
    /// a default implementation of command macro interface
    /// </summary>
    public class CMN_CommandMacro : ICommandMacro
    {
        public CMN_CommandMacro()
        {
            m_ListMacroCmds = new List<ICommand>();
        }

        ~CMN_CommandMacro ()
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// to record command begin
        /// </summary>
        public void RecordBegin()
        {
            m_ListMacroCmds.Clear();
            m_bRecord = true;
        }

        public void RecordEnd()
        {
            m_bRecord = false;
        }

        public bool IsRecord()
        {
            return m_bRecord;
        }
        #region ICommandMacro Members

        /// <summary>
        /// record the command to the macro command list
        /// </summary>
        /// <param name="cmd"></param>
        public void Record(ICommand cmd)
        {
            m_ListMacroCmds.Add(cmd);
        }

        public void RecordUndo(ICommand cmd)
        {
            m_ListMacroCmds.Remove(cmd);
        }

        public void RecordRedo(ICommand cmd)
        {
            m_ListMacroCmds.Add(cmd);
        }

        /// <summary>
        /// Get all the command recoreded in the macro command list
        /// </summary>
        /// <returns></returns>
        public List<ICommand> GetMacroCommands()
        {
            return m_ListMacroCmds;
        }

        /// <summary>
        /// read the macro command list from a file
        /// </summary>
        /// <param name="strMacroFile"></param>
        /// <returns></returns>
        public bool ReadMacro(string strMacroFile)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new MacroValueBinder();
            using (Stream stream = new FileStream(strMacroFile, FileMode.Open))
            {
                m_ListMacroCmds.Clear();
                int nCount = (int)formatter.Deserialize(stream);
                int nMacroType = 0;
                for (int i=0; i<nCount; i++)
                {
                    nMacroType = (int)formatter.Deserialize(stream);
                    ICommand cmd = m_CommandCenter.CreateCommand(nMacroType); 
                    cmd.Deserialize(formatter, stream);
                    m_ListMacroCmds.Add(cmd);
                }
            }
            return true;
        }

        /// <summary>
        /// write the command macro list to a file
        /// </summary>
        /// <param name="strMacroFile"></param>
        /// <returns></returns>
        public bool WriteMacro(string strMacroFile)
        {
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new FileStream(strMacroFile, FileMode.Create))
            {
                int nCount = m_ListMacroCmds.Count;
                formatter.Serialize(stream, nCount);
                for (int i=0; i<nCount; i++)
                {
                    ICommand cmd = m_ListMacroCmds[i];
                    cmd.Serialize(formatter, stream);
                }
            }

            return true;
        }

        public ICommandCenter CommandCenter
        {
            get { return m_CommandCenter; }
            set { m_CommandCenter = value; }
        }
        #endregion

        /// <summary>
        /// lets a macro file build only the plain values that commands write (numbers, flags,
        /// text, dates); any other type in the file stops the read
        /// </summary>
        private sealed class MacroValueBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(int).Assembly.GetType(typeName);
                if (type == null || (type.IsPrimitive == false && type != typeof(string)
                    && type != typeof(decimal) && type != typeof(DateTime)))
                {
                    throw new SerializationException("a macro file may not hold the type " + typeName);
                }
                return type;
            }
        }

        #region member variable
        private bool m_bRecord = false;
        private List<ICommand> m_ListMacroCmds = null;
        private ICommandCenter m_CommandCenter = null;//pointer to command center
        #endregion
    }
    #endregion
}
