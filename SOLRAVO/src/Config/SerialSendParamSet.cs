namespace SOLRAVO.Config
{
    /// <summary>
    /// 串口各小段发送数据参数
    /// </summary>
    public class SerialSendParamSet
    {
        /// <summary>
        /// 要连接的设备小段标识
        /// </summary>
        public string SectionName { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public byte DeviceID { get; set; }

        /// <summary>
        /// 功能码
        /// </summary>
        public ushort FuncCode { get; set; }

        /// <summary>
        /// 起始地址
        /// </summary>
        public ushort StartAddr { get; set; }

        /// <summary>
        /// 数据长度
        /// </summary>
        public ushort DataLen { get; set; }

        /// <summary>
        /// 大小端标识
        /// </summary>
        public bool? BigEnd { get; set; }

        /// <summary>
        /// 是否添加校验码
        /// </summary>
        public bool? AddCRC { get; set; }

        /// <summary>
        /// 寄存器起始地址
        /// </summary>
        public ushort? RegStartAddr { get; set; }

        /// <summary>
        /// 开关
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SerialSendParamSet()
        {
            BigEnd = false;
            // A CRC is appended unless the section turns it off.
            AddCRC = true;
            Enable = true;
            // A null RegStartAddr means the section is never matched from an unsolicited frame.
            RegStartAddr = null;
        }
    }
}
