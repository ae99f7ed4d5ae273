/*
 * Holds a process-wide list of exceptions reported during a command rather than thrown. The worker
 * clears it before each command, undo or redo and then asks GetException for a single exception.
 * That exception's message names the command, gives the count and lists each reported message on
 * its own line, and null means none were reported.
 */
namespace CMN_Command
{
    using System;
    using System.Collections.Generic;

    public class CMN_ExceptionMonitor
    {
        #region Properties
        public static List<Exception> ExceptionList
        {
            get { return CMN_ExceptionMonitor.m_ExceptionList; }
            set { CMN_ExceptionMonitor.m_ExceptionList = value; }
        }
        #endregion

        public static void ClearException()
        {
            lock (m_SyncObj)
            {
                ExceptionList.Clear();
            }
        }

        public static void AddException(Exception ex)
        {
            lock (m_SyncObj)
            {
                ExceptionList.Add(ex);
            }
        }

        public static Exception GetException(ICommand cmdExcuting)
        {
            int nExceptionCount = ExceptionList.Count;
            if (nExceptionCount > 0)
            {
                string strException = string.Format("Excute command[{0}] happen {1} exceptions:",
                    cmdExcuting.ToString(), nExceptionCount);
                lock (m_SyncObj)
                {
                    foreach (Exception exTmp in ExceptionList)
                    {
                        strException = strException + "\n" + exTmp.Message;
                    }
                }
                return new Exception(strException);
            }
            return null;
        }

        #region member variable
        private static object m_SyncObj = new object();
        #endregion

        private static List<Exception> m_ExceptionList = new List<Exception>();

    }
}
