/*
 * Declares the export center that the caller hands to the command center through
 * ICommandCenter.ExportCenter. The command center's thread stops it when the center is stopped.
 */

namespace CMN_Export
{
    /// <summary>
    /// 导出中心接口
    /// </summary>
    public interface IExportCenter
    {
        /// <summary>
        /// 停止导出中心
        /// </summary>
        void Stop();
    }
}
