/*
 * Declares a recorder that captures commands between RecordBegin and RecordEnd, with normal, redo
 * and undo runs each recorded by their own call. It hands back the recorded list and saves or
 * loads it by file path, reporting success as a bool.
 */
using System.Collections.Generic;

namespace CMN_Command
{
    /// <summary>
    /// 命令宏接口
    /// </summary>
    public interface ICommandMacro
    {
        /// <summary>
        /// Back-reference to the center the macro records from, the other side of
        /// ICommandCenter.CommandMacro.
        /// </summary>
        ICommandCenter CommandCenter
        {
            get;
            set;
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        void RecordBegin();

        /// <summary>
        /// 结束录制
        /// </summary>
        void RecordEnd();

        /// <summary>
        /// 是否正在录制
        /// </summary>
        bool IsRecord();

        /// <summary>
        /// 录制操作
        /// </summary>
        /// <param name="cmd">命令</param>
        void Record(ICommand cmd);

        void RecordRedo(ICommand cmd);

        void RecordUndo(ICommand cmd);

        List<ICommand> GetMacroCommands();

        /// <summary>
        /// 读取宏
        /// </summary>
        /// <param name="strMacroFile">宏文件路径</param>
        /// <returns>成功或失败</returns>
        bool ReadMacro(string strMacroFile);

        /// <summary>
        /// 写宏
        /// </summary>
        /// <param name="strMacroFile">宏文件路径</param>
        /// <returns>成功或失败</returns>
        bool WriteMacro(string strMacroFile);
    }
}
