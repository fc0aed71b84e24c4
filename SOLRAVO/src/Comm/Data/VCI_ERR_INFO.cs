using System;
using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{
    /// <summary>
    /// 错误异常信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_ERR_INFO
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public UInt32 ErrCode;
        /// <summary>
        /// 被动状态错误数据1
        /// </summary>
        public Byte Passive_ErrData1;
        /// <summary>
        /// 被动状态错误数据2
        /// </summary>
        public Byte Passive_ErrData2;
        /// <summary>
        /// 被动状态错误数据3
        /// </summary>
        public Byte Passive_ErrData3;
        /// <summary>
        /// 仲裁状态丢失错误数据
        /// </summary>
        public Byte ArLost_ErrData;
    } 
}
