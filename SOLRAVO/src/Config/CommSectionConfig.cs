using System.Collections.Generic;

namespace SOLRAVO.Config
{
    /// <summary>
    /// 通讯数据小段的解析参数类
    /// </summary>
    public class RecvParamSet
    {
        /// <summary>
        /// 通讯配置参数的属性名
        /// </summary>
        public string PropName { get; set; }

        /// <summary>
        /// 解析数据的方法名
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// 在数据数组中的偏移地址
        /// </summary>
        public ushort OffSetAddr { get; set; }

        /// <summary>
        /// 要解析的数据长度
        /// </summary> 
        public ushort DataLen { get; set; }

        /// <summary>
        /// 偏移量
        /// </summary> 
        public short? OffSet { get; set; }
         

        /// <summary>
        /// 比率
        /// </summary>
        public float? Ratio { get; set; }


        /// <summary>
        /// 大小端模式
        /// </summary> 
        public bool BigEnd { get; set; }

        /// <summary>
        /// 接收开关
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public RecvParamSet()
        {
            // Items start enabled and little-endian, reading from offset 0.
            OffSetAddr = 0;
            BigEnd = false;
            Enable = true;
        }
    }

    /// <summary>
    /// A CAN item may also be filtered by the first two data bytes.
    /// </summary>
    public class CanRecvParamSet : RecvParamSet
    {
        /// <summary>
        /// 功能码1
        /// </summary>
        public byte? FuncCode1 { get; set; }

        /// <summary>
        /// 功能码2
        /// </summary> 
        public byte? FuncCode2 { get; set; }

        public CanRecvParamSet()
        {
            FuncCode1 = null;
            FuncCode2 = null;
        }
    }

    public class CanRecvDataItem
    {
        public string Method { get; set; }

        /// <summary>
        /// Null values are left out when serialized.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public byte? FuncCode1 { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public byte? FuncCode2 { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
    }

    public class CanSendParamSet
    {
        public string SectionName { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 数据帧
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// 发送类型
        /// </summary>
        public byte SendType { get; set; }
        /// <summary>
        /// 远程帧
        /// </summary>
        public byte RemoteFrame { get; set; }
        /// <summary>
        /// 扩展帧
        /// </summary>
        public byte ExtendFrame { get; set; }

        /// <summary>
        /// Defaults are send type 1, a data frame (not remote) and an extended frame.
        /// </summary>
        public CanSendParamSet()
        {
            SendType = 1;
            RemoteFrame = 0;
            ExtendFrame = 1;
        }
    }

    /// <summary>
    /// 串口数据处理单元
    /// </summary>
    public class SerialCommDataUnit
    {
        /// <summary>
        /// 发送相关参数
        /// </summary> 
        public SerialSendParamSet SendParamItem { get; set; }

        /// <summary>
        /// 接收相关参数
        /// </summary>
        public List<RecvParamSet> RecvParamItems { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public SerialCommDataUnit()
        {
            RecvParamItems = new List<RecvParamSet>();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="item">发送相关参数</param>
        public SerialCommDataUnit(SerialSendParamSet item)
        {
            SendParamItem = item;
            RecvParamItems = new List<RecvParamSet>();
        }
    }

    /// <summary>
    /// CAN数据处理单元
    /// </summary>
    public class CANCommDataUnit
    {
        /// <summary>
        /// 发送相关参数
        /// </summary>
        public CanSendParamSet SendParamItem { get; set; }

        /// <summary>
        /// 接收相关参数
        /// </summary>
        public List<CanRecvParamSet> RecvParamItems { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public CANCommDataUnit()
        {
            RecvParamItems = new List<CanRecvParamSet>();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="item">发送相关参数</param>
        public CANCommDataUnit(CanSendParamSet item)
        {
            SendParamItem = item;
            RecvParamItems = new List<CanRecvParamSet>();
        }
    }
}
