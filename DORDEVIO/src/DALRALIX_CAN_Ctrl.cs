/*
 * Exposes a CAN interface card as a designer-configurable component that passes all traffic to a
 * CANDataProc. Init builds that processor once from the current settings. It then initializes the
 * processor with the shared _DataSet and subscribes to its receive event, which is raised again as
 * _RecvEvent. Start, SendData and CheckState forward to the processor. While it is null, before a
 * successful Init or after Stop, they do nothing or return false. Stop discards the processor, so
 * settings changed afterwards take effect only on the next Init.
 */
using OLP_CommBase;
using SOLRAVO;
using SOLRAVO.Comm.Events;
using DORDEVIO.Converter;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DORDEVIO
{
    /// <summary>
    /// 统一CAN卡操作类
    /// </summary>
    public class DALRALIX_CAN_Ctrl : Component
    {
        /// <summary>
        /// 组件容器
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region 可配置属性
        /// <summary>
        /// 波特率
        /// </summary>
        private string m_BaudRate
        {
            get;
            set;
        }

        /// <summary>
        /// The chosen string is passed unchanged to the CANDataProc constructor in Init, for
        /// example the default "250Kbps". BaudRateListConverter governs how the property grid edits
        /// it.
        /// </summary>
        [TypeConverter(typeof(BaudRateListConverter))]
        [Description("BaudRate(Kbps)")]
        [Category("_Settings")]
        public string _BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; }
        }

        /// <summary>
        /// 接口卡类型
        /// </summary>
        [Description("Type")]
        [Category("_Settings")]
        public CAN_DEVICETYPE _DeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// 帧格式
        /// </summary>
        private string m_FrameFotmat
        {
            get;
            set;
        }

        /// <summary>
        /// The parameterless constructor sets the default "Standard", and FrameformatConvert
        /// governs how the property grid edits the string.
        /// </summary>
        [Description("Frame format")]
        [TypeConverter(typeof(FrameformatConvert))]
        [Category("_Settings")]
        public string _FrameFotmat
        {
            get { return m_FrameFotmat; }
            set { m_FrameFotmat = value; }
        }

        /// <summary>
        /// 帧类型
        /// </summary>
        private string m_FrameType
        {
            get;
            set;
        }

        [Category("_Settings")]
        [Description("Frame type")]
        [TypeConverter(typeof(FrameTypeConverter))]
        public string _FrameType
        {
            get { return m_FrameType; }
            set { m_FrameType = value; }
        }


        /// <summary>
        /// 设备索引号
        /// </summary>
        [Category("_Settings")]
        [Description("Device Index")]
        public uint _DeviceIndex
        {
            get;
            set;
        }

        /// <summary>
        /// CAN通道索引号
        /// </summary>
        [Description("CAN Index")]
        [Category("_Settings")]
        public uint _CANIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 滤波方式
        /// </summary>
        private string m_Filter
        {
            get;
            set;
        }

        /// <summary>
        /// Init reduces this string to a byte for CANDataProc. Exactly "Single Filter", the
        /// constructor default, gives 1, and any other text, including null, gives 0.
        /// </summary>
        [Category("_Settings")]
        [Description("Filter methods")]
        [TypeConverter(typeof(FilterMthodsConvert))]
        public string _Filter
        {
            get { return m_Filter; }
            set { m_Filter = value; }
        }


        /// <summary>
        /// 保留
        /// </summary>
        [Description("When the device is CAN232, this parameter is used to open the cold port baud rate. USB-CAN is reserved")]
        [Category("_Settings")]
        public uint _Reserved
        {
            get;
            set;
        }
        #endregion

        #region 事件
        /// <summary>
        /// 接收数据事件
        /// </summary>
        [Description("Recv data event")]
        [Category("_Events")]
        public event RecvEventHandler _RecvEvent;
        #endregion

        #region 外部文件
        /// <summary>
        /// 配置文件名称
        /// </summary>
        [Category("_ExternalFile")]
        [Description("Profile name")]
        public string _CfgFileName
        {
            get;
            set;
        }


        /// <summary>
        /// 脚本文件名称
        /// </summary>
        [Category("_ExternalFile")]
        [Description("Script file name")]
        public string _ScriptFileName
        {
            get;
            set;
        }

        #endregion 外部文件

        #region 其他
        /// <summary>
        /// 通信间隔时间（毫秒）
        /// </summary>
        [Category("_Others")]
        [Description("Communication interval time(millisecond)")]
        public int _CommInterval
        {
            // Handed to CANDataProc as its interval argument; this component defaults it to 5 ms.
            get;
            set;
        }
        #endregion 其他


        #region 只读属性
         /// <summary>
        /// CAN数据处理类
        /// </summary>
        private CANDataProc m_CANDataProc
        {
            get;
            set;
        }
      
        #endregion 只读属性


        #region 公开字段

        /// <summary>
        /// 数据容器
        /// </summary>
        [Browsable(false)]
        [Description("DataSet")]
        public volatile Dictionary<string, Dictionary<string, object>> _DataSet = new Dictionary<string, Dictionary<string, object>>();

        #endregion 公开字段

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public DALRALIX_CAN_Ctrl()
        {
            // Creates the components container that Dispose releases.
            InitializeComponent();          
            _DeviceType = CAN_DEVICETYPE.NONE;
            m_BaudRate = "250Kbps";
            m_Filter = "Single Filter";
            m_FrameFotmat = "Standard";
            m_FrameType = "Data frame";
            _CfgFileName = "SysConfig.conf";
            _ScriptFileName = "DecodeMethods.cs";
            _DeviceIndex = 0;
            _CANIndex = 0;
            _Reserved = 0;
            _CommInterval = 5;

        }


        /// <summary>
        /// 初始
        /// </summary>
        /// <param name="container"></param>
        public DALRALIX_CAN_Ctrl(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            // The container takes ownership, so disposing the container disposes this component
            // and, through Dispose, stops its processor.
            InitializeComponent();           
        }


        #endregion
        #region 方法
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            try
            {
                // The processor is created only once. A repeated Init reuses it with its original
                // settings and only re-runs its Init, so a settings change needs Stop before Init.
                if (m_CANDataProc == null)
                {
                    // With the defaults this becomes "250Kbps", device type NONE cast to 0, device
                    // 0, channel 0, reserved 0, filter byte 1, "SysConfig.conf",
                    // "DecodeMethods.cs" and interval 5.
                    m_CANDataProc = new CANDataProc(_BaudRate, (uint)_DeviceType, _DeviceIndex, _CANIndex, _Reserved, Convert.ToByte(m_Filter == "Single Filter" ? 1 : 0), _CfgFileName, _ScriptFileName, _CommInterval);
                }

                // Stop never replaces _DataSet, so every Init, including one after Stop, hands
                // over the same dictionary instance.
                m_CANDataProc.Init(_DataSet);

                // The handler is added once, however often Init runs without Stop.
                InitEvents();
            }
            catch (Exception ex)
            {
                // Exceptions from construction or Init are logged, not rethrown. If construction
                // failed, the processor stays null and Start, SendData and CheckState quietly do
                // nothing.
                Log.Critical(string.Format("Communication component initialization failed,Ex:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            if (m_CANDataProc == null)
            {
                return;
            }
            // A Start before Init, or after Stop, returns without effect.
            m_CANDataProc.Start();
        }



        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {

            if (m_CANDataProc != null)
            {
                // Clearing the reference after stopping makes a second Stop a no-op and forces the
                // next Init to build a fresh processor from the current settings.
                m_CANDataProc.Stop();
                m_CANDataProc = null;
            }
        }



        /// <summary>
        /// 检查CAN通信状态
        /// </summary>
        /// <returns></returns>
        public bool CheckState()
        {
            // No processor means no link, so false is reported before Init and after Stop.
            if (m_CANDataProc == null)
            {
                return false;
            }
            return   m_CANDataProc.CheckState();   //CAN_ReadBufferNum成功读取不代表通信正常，只供重启机制调用，外部不建议调用该方法
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="ID">帧ID</param>
        /// <param name="data">数据</param>
        /// <param name="sendType">发送类型，0正常发送，帧标识会发送失败后自发自收；1单次发送；2自发自收</param>
        /// <param name="remoteFlag">帧标识，0数据帧，1远程帧</param>
        /// <param name="externFlag">帧标识，0标准帧，1扩展帧</param>
        public void SendData(uint ID, byte[] data, byte sendType = 1, byte remoteFlag = 0, byte externFlag = 1)
        {
            // Frames are dropped without any error when there is no processor. The defaults send
            // once (1) a data frame (0) with an extended ID (1).
            if (m_CANDataProc == null)
            {
                return;
            }
            m_CANDataProc.SendData(ID, data, sendType, remoteFlag, externFlag);
        }
        #endregion
        #region private函数
        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            // Removing a handler that is not subscribed does nothing, so the first call works and
            // later calls cannot stack a second handler.
            m_CANDataProc.RecvEvent -= m_CANDataProc_RecvEvent;
            m_CANDataProc.RecvEvent += m_CANDataProc_RecvEvent;
        }
        

        /// <summary>
        /// 数据接收事件
        /// </summary>
        /// <param name="args"></param>
        private void m_CANDataProc_RecvEvent(RecvEventArgs args)
        {
            // The event is null while nobody has subscribed, and this check keeps the processor's
            // receive callback from throwing.
            if (_RecvEvent != null)
            {
                _RecvEvent(args);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed objects are touched only on explicit disposal; the finalizer path, with
            // disposing false, goes straight to the base.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // A component disposed while running stops its processor.
            if (disposing)
            {
                // Stop already guards against a null processor, so disposing an idle or stopped
                // component changes nothing further.
                Stop();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region CAN卡支持的类型
        /// <summary>
        /// Init casts the chosen member to uint for CANDataProc, so the processor receives the
        /// numeric values, not the names; NONE (0) is the constructor default.
        /// </summary>
        public enum CAN_DEVICETYPE
        {
            NONE = 0,
            PCI5121 = 1,
            PCI9810 = 2,
            USBCAN1 = 3,
            USBCAN2 = 4,
            PCI9820 = 5,
            CAN232 = 6,
            PCI5110 = 7,
            CANLITE = 8,
            ISA9620 = 9,
            ISA5420 = 10,
            PC104CAN = 11,
            CANETUDP = 12,
            DNP9810 = 13,
            PCI9840 = 14,
            PC104CAN2 = 15,
            PCI9820I = 16,
            CANETTCP = 17,
            PEC9920 = 18,
            PCI5010U = 19,
            USBCAN_E_U = 20,
            USBCAN_2E_U = 21,
            PCI5020U = 22,
            EG20T_CAN = 23,

        }
        #endregion
    }
}
