/*
 * Declares the hub that takes commands from outside, checks them against added rules, queues them
 * and runs them, with hooks before and after each normal, undo and redo run. The expected order is
 * Init, then Start before any command is added, and Stop to end intake. Work_ExcuteCommand is the
 * repeated step that takes queued commands and runs them. Several commands can be grouped into one
 * while IsConstructingComposeCommand is true. Failures, diagnostics, macro recording, audit
 * tracing and export each go through a property that is set from outside.
 */
using CMN_Export;
using System;

namespace CMN_Command
{
    /// <summary>
    /// 命令异常回调
    /// </summary>
    /// <param name="ex">异常</param>
    public delegate void ExceptionCallback(Exception ex);

    /// <summary>
    /// 诊断命令
    /// </summary>
    /// <param name="cmd"></param>
    public delegate void DiagnoseCommandCallback(ICommand cmd);

    /// <summary>
    /// 命令中心接口
    /// </summary>
    public interface ICommandCenter
    {
        /// <summary>
        /// 宏命令
        /// </summary>
        ICommandMacro CommandMacro
        {
            // ICommandMacro has its own CommandCenter property, so a center and its macro can each
            // point at the other.
            get;
            set;
        }

        /// <summary>
        /// 是否能Undo操作
        /// </summary>
        bool IsCanUndo
        {
            // Only a getter: the value comes from the center's own undo history and cannot be set
            // by callers.
            get;
        }

        /// <summary>
        /// 是否能Redo操作
        /// </summary>
        bool IsCanRedo
        {
            // Like IsCanUndo, there is only a getter, so the value reflects what the center holds
            // for redo.
            get;
        }

        /// <summary>
        /// 异常回调
        /// </summary>
        ExceptionCallback ExceptionCallback
        {
            // Holds one ExceptionCallback, which takes the Exception. The setter accepts null, so
            // code that invokes the callback needs to check for null first.
            get;
            set;
        }

        /// <summary>
        /// 初始化命令中心基础数据等
        /// </summary>
        void Init();

        /// <summary>
        /// 命令中心构建/启动，在此construct命令池、正式接收外界命令
        /// </summary>
        void Start();

        /// <summary>
        /// 命令中心销毁/停止，停止接收外界命令
        /// </summary>
        void Stop();

        /// <summary>
        /// 判断是否能添加命令
        /// </summary>
        /// <param name="cmd">命令</param>
        bool CheckAddCommand(ICommand cmd);

        /// <summary>
        /// 添加命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void AddCommand(ICommand cmd);

        /// <summary>
        /// 清除命令
        /// </summary>
        void ClearCommand();

        /// <summary>
        /// 取命令
        /// </summary>
        ICommand GetCommand();

        /// <summary>
        /// 心跳处理命令
        /// </summary>
        void Work_ExcuteCommand();

        /// <summary>
        /// 后处理命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void PostExcute(ICommand cmd);

        /// <summary>
        /// 处理命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void Excute(ICommand cmd);

        /// <summary>
        /// 处理前命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void PreExcute(ICommand cmd);

        /// <summary>
        /// Redo后处理命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void PostExcute_Redo(ICommand cmd);

        /// <summary>
        /// Redo前处理命令
        /// </summary>
        /// <param name="cmd">命令</param>
        void PreExcute_Redo(ICommand cmd);

        /// <summary>
        /// Undo后处理命令
        /// </summary>
        /// <param name="cmd">命令码</param>
        void PostExcute_Undo(ICommand cmd);

        /// <summary>
        /// Undo前处理命令
        /// </summary>
        /// <param name="cmd">命令码</param>
        void PreExcute_Undo(ICommand cmd);

        /// <summary>
        /// 拼装命令码;
        /// 不过目前是组合，把多个命令码合成一个命令码
        /// </summary>
        /// <param name="cmd">命令</param>
        void ComposeCommand(ICommand cmd);

        /// <summary>
        /// 添加命令检测规则
        /// </summary>
        /// <param name="cmdRule">命令检测规则</param>
        void AddCommandRule(ICommandRule cmdRule);

        /// <summary>
        /// 清除命令检测规则
        /// </summary>
        void ClearCommandRule();

        /// <summary>
        /// 创建命令
        /// </summary>
        /// <param name="nType">命令类型</param>
        /// <returns>命令</returns>
        ICommand CreateCommand(int nType);

        /// <summary>
        /// 执行Undo操作
        /// </summary>
        void Undo();

        /// <summary>
        /// 执行Redo操作
        /// </summary>
        void Redo();

        /// <summary>
        /// 命令中心是否闲置
        /// </summary>
        /// <returns>是，否</returns>
        bool IsIdle();

        /// <summary>
        /// 命令中心组合命令是否开始
        /// </summary>
        bool IsConstructingComposeCommand { get; }

        /// <summary>
        /// 是否需要审计追溯
        /// </summary>
        bool IsAuditTrail
        {
            // This flag belongs to the hub and sits beside ICommand.IsAuditTrail, so audit tracing
            // has a setting at both the center level and the command level.
            get;
            set;
        }

        /// <summary>
        /// 导出中心接口
        /// </summary>
        IExportCenter ExportCenter
        {
            // The export center is given through the setter, and its type comes from the
            // CMN_Export namespace imported above.
            get;
            set;
        }

        /// <summary>
        /// 诊断命令的接口
        /// </summary>
        DiagnoseCommandCallback DiagnoseCommand { get; set; }
    }

}
