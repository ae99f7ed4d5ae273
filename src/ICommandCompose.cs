/*
 * A command that holds a list of commands, grouping several into one.
 */
using System.Collections.Generic;

namespace CMN_Command
{
    /// <summary>
    /// 组合命令
    /// </summary>
    public interface ICommandCompose : ICommand
    {
        List<ICommand> CommandList
        {
            get;
            set;
        }
    }
}
