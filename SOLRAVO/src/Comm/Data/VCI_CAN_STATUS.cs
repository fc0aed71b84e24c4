using System.Runtime.InteropServices;

namespace SOLRAVO.Comm.Data
{
    /// <summary>
    /// CAN状态
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VCI_CAN_STATUS
    {
        /// <summary>
        /// 错误中断类型
        /// </summary>
        public byte ErrInterrupt;
        /// <summary>
        /// 模式寄存器值
        /// </summary>
        public byte regMode;
        /// <summary>
        /// 状态寄存器值
        /// </summary>
        public byte regStatus;
        /// <summary>
        /// 仲裁丢失寄存器
        /// </summary>
        public byte regALCapture;
        /// <summary>
        /// 错误寄存器
        /// </summary>
        public byte regECCapture;
        /// <summary>
        /// 错误警告限制寄存器
        /// </summary>
        public byte regEWLimit;
        /// <summary>
        /// 接收错误寄存器
        /// </summary>
        public byte regRECounter;
        /// <summary>
        /// 发送错误寄存器
        /// </summary>
        public byte regTECounter;
        /// <summary>
        /// 系统保留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
    }
}
