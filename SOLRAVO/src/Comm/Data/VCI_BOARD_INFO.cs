using System;
using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{
    /// <summary>
    /// 板卡信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_BOARD_INFO
    {
        /// <summary>
        /// 硬件版本
        /// </summary>
        public UInt16 hw_Version;
        /// <summary>
        /// 固件版本
        /// </summary>
        public UInt16 fw_Version;
        /// <summary>
        /// 驱动版本
        /// </summary>
        public UInt16 dr_Version;
        /// <summary>
        /// 接口库版本
        /// </summary>
        public UInt16 in_Version;
        /// <summary>
        /// 中断号
        /// </summary>
        public UInt16 irq_Num;
        /// <summary>
        /// CAN数量
        /// </summary>
        public Byte can_Num;
        /// <summary>
        /// 序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public Byte[] str_Serial_Num;
        /// <summary>
        /// 板卡描述
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public Byte[] str_hw_Type;
        /// <summary>
        /// 系统保留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] Reserved;
    }
}
