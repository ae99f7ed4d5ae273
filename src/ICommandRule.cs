/*
 * Declares a rule that the command center checks each command against before it takes it.
 */

namespace CMN_Command
{
    /// <summary>
    /// 命令检测规则接口
    /// </summary>
    public interface ICommandRule
    {
        /// <summary>
        /// 检测命令
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <returns>true: the command may be added</returns>
        bool CheckCommand(ICommand cmd);
    }
}
