/*
 * Orders log severities from DEBUG 0 to CRITICAL 4; each Description is the text
 * BaseUtil.GetEnumDesc returns for that level.
 */
using System.ComponentModel;

namespace OLP_CommBase
{
    /// <summary>
    /// 日志等级，Log.RecordLevel 以下的等级不记录
    /// </summary>
    public enum LOGLEVEL
    {
        [Description("DEBUG")]
        DEBUG = 0,

        [Description("INFO")]
        INFO = 1,

        [Description("WARNING")]
        WARNING = 2,

        [Description("ERROR")]
        ERROR = 3,

        [Description("CRITICAL")]
        CRITICAL = 4,
    }
}
