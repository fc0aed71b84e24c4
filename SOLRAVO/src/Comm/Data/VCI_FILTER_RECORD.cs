using System;
using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{ 
    /// <summary>
    /// 滤波记录结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_FILTER_RECORD
    {
        /// <summary>
        /// 扩展帧标志
        /// </summary>
        public UInt32 ExtFrame ;
        /// <summary>
        /// 起始
        /// </summary>
        public UInt32 Start;
        /// <summary>
        /// 结束
        /// </summary>
        public UInt32 End;
    }
}
