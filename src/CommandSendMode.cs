namespace CMN_Command
{
    /// <summary>
    /// 命令码发送模式
    /// </summary>
    public enum CommandSendMode
    {
        /// <summary>
        /// 普通
        /// </summary>
        Normal,
        /// <summary>
        /// 优先
        /// </summary>
        Priority
    }
}
