using System;
using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{
    /// <summary>
    /// CAN帧结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_CAN_OBJ
    {
        /// <summary>
        /// 帧ID
        /// </summary>
        public UInt32 ID;
        /// <summary>
        /// 接收到信息帧时的时间标识
        /// </summary>
        public UInt32 TimeStamp;
        /// <summary>
        /// 是否使用时间标识
        /// </summary>
        public Byte TimeFlag;
        /// <summary>
        /// 发送帧类型
        /// </summary>
        public Byte SendType;
        /// <summary>
        /// 是否是远程帧
        /// </summary>
        public Byte RemoteFlag;
        /// <summary>
        /// 是否是扩展帧
        /// </summary>
        public Byte ExternFlag;
        /// <summary>
        /// 数据长度
        /// </summary>
        public Byte DataLen;
        /// <summary>
        /// 数据
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] Data;
        /// <summary>
        /// 系统保留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] Reserved;
    }
}
