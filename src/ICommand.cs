/*
 * Declares what every command offers: run, send, do and undo itself, carry flags the hub reads,
 * write and read itself through any IFormatter over a Stream, and hold extra values under string
 * keys.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

namespace CMN_Command
{
    /// <summary>
    /// 命令接口
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 执行命令
        /// </summary>
        void Excute();

        /// <summary>
        /// 发送命令
        /// </summary>
        void Send();
        /// <summary>
        /// 正常执行
        /// </summary>
        void Do();

        /// <summary>
        /// 撤销执行
        /// </summary>
        void Undo();

        /// <summary>
        /// IsCanUndo and IsUndo are separate flags, so whether a command may be undone is kept
        /// apart from whether it is being undone.
        /// </summary>
        bool IsCanUndo { get; set; }

        bool IsUndo
        {
            get;
            set;
        }

        bool IsUserModify
        {
            get;
            set;
        }

        bool IsNeedBlockUserInput
        {
            get;
            set;
        }

        /// <summary>
        /// 是否需要审计追溯
        /// </summary>
        bool IsAuditTrail
        {
            get;
            set;
        }

        int Type
        {
            get;
            set;
        }

        /// <summary>
        /// The caller supplies both the formatter and the stream, so one formatter can write
        /// commands into any Stream.
        /// </summary>
        void Serialize(IFormatter formatter, Stream stream);

        void Deserialize(IFormatter formatter, Stream stream);

        object GetCommandExInfo(string Key);

        void SetCommandExInfo(string Key, object Info);

        object FilterGateSynchrolock { get; set; }
    }
}
