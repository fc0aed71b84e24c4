using System;
using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{
    /// <summary>
    /// 初始化配置结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_INIT_CONFIG
    {
        /// <summary>
        /// 验收码
        /// </summary>
        public UInt32 AccCode;
        /// <summary>
        /// 屏蔽码
        /// </summary>
        public UInt32 AccMask;
        /// <summary>
        /// 系统保留
        /// </summary>
        public UInt32 Reserved;
        /// <summary>
        /// 滤波方式
        /// 1:仅接收所有帧
        /// 0:仅接收标准帧
        /// 2:仅接收扩展帧
        /// </summary>
        public Byte Filter;
        /// <summary>
        /// 波特率
        /// </summary>
        public Byte Timing0;
        /// <summary>
        /// 波特率
        /// </summary>
        public Byte Timing1;
        /// <summary>
        /// SJA1000的模式
        /// 0:正常模式
        /// 1:只听模式
        /// </summary>
        public Byte Mode;
    }
}
