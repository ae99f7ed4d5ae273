/*
 * Base for every command: it carries a type number, the undo flags, a per-command dictionary of
 * extra values and an optional lock object, and it routes Excute to Do or Undo. All commands share
 * one static command center, which Send posts to and which the audit-trail setting consults.
 */
namespace CMN_Command
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.IO;

    public abstract class CMN_Command_Base : ICommand
    {
        public abstract void Do();
        public abstract void Undo();
        public abstract void Serialize(IFormatter formatter, Stream stream);
        public abstract void Deserialize(IFormatter formatter, Stream stream);

        public CMN_Command_Base()
        {
            IsUserModify = false;
            IsNeedBlockUserInput = false;
        }

        ~CMN_Command_Base ()
        {
        }

        public virtual void Dispose()
        {
        }
        #region ICommand Members
        public int Type
        {
            get { return m_nType; }
            set { m_nType = value; }
        }

        public bool IsUserModify { get; set; }

        public bool IsNeedBlockUserInput { get; set; }

        public bool IsAuditTrail
        {
            get
            {
                // Both this command's flag and the center's flag must be true, and reading this
                // needs the static center to be set.
                return m_IsAuditTrail && CommandCenter.IsAuditTrail;
            }
            set
            {
                m_IsAuditTrail = value;
            }
        }

        /// <summary>
        /// Static, so shared by every command; CMN_CommandCenter.Init sets it.
        /// </summary>
        public static ICommandCenter CommandCenter
        {
            get { return CMN_Command_Base.m_CommandCenter; }
            set { CMN_Command_Base.m_CommandCenter = value; }
        }

        public object FilterGateSynchrolock
        {
            get { return m_filterGateSynchrolock; }
            set { m_filterGateSynchrolock = value; }
        }

        #region Excute including Do and Undo
        public virtual void Excute()
        {
            // When a gate object is set, execution is serialized with any other code that locks
            // the same object.
            if (m_filterGateSynchrolock != null)
            {
                lock (m_filterGateSynchrolock)
                {
                    ExcuteItem();
                }
            }
            else
            {
                ExcuteItem();
            }
        }

        private void ExcuteItem()
        {
            // Undo runs only for an undoable command whose IsUndo is set; any other combination
            // runs Do.
            if (m_IsCanUndo == true && m_IsUndo == true)
            {
                Undo();
            }
            else
            {
                Do();
            }
        }
        #endregion

        /// <summary>
        /// send command
        /// </summary>
        public virtual void Send()
        {
            // With no center registered, Send does nothing.
            if (m_CommandCenter != null)
            {
                m_CommandCenter.AddCommand(this);
            }
        }

        public bool IsUndo
        {
            get { return m_IsUndo; }
            set { m_IsUndo = value; }
        }

        public bool IsCanUndo
        {
            get { return m_IsCanUndo; }
            set { m_IsCanUndo = value; }
        }

        public object GetCommandExInfo(string Key)
        {
            // The dictionary indexer throws KeyNotFoundException for a key that was never set.
            return m_DicCmdInfoEx[Key];
        }

        public void SetCommandExInfo(string Key, object Info)
        {
            m_DicCmdInfoEx[Key] = Info;
        }
        #endregion
        private Dictionary<string, object> m_DicCmdInfoEx = new Dictionary<string, object>();
        protected bool m_IsAuditTrail = true;
        private static ICommandCenter m_CommandCenter = null;

        protected bool m_IsCanUndo = false;
        /// <summary>
        /// Set by the command center while the command is being undone.
        /// </summary>
        protected bool m_IsUndo = false; //redo or execute?

        private object m_filterGateSynchrolock = null;        
        protected int m_nType = 0;
    }
}
