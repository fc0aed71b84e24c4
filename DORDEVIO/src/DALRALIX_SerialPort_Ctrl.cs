/*
 * Wraps a SerialPort and a CommDataProc as a designer-configurable component. Init creates the
 * port, or reapplies the settings to it while it is closed, and creates the processor once. It
 * hands the processor the port and the shared _DataSet, then sizes the read buffer and subscribes
 * to the receive event, which is raised again as _RecvEvent. The send, pause and counter methods
 * forward to the processor and return quietly, or with 0 or false, while it is null. Stop halts
 * the processor, closes the port and drops both, so the next Init rebuilds them from the current
 * settings.
 */
using SOLRAVO;
using SOLRAVO.Comm.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using OLP_CommBase;

namespace DORDEVIO
{
    /// <summary>
    /// 统一串口处理类
    /// </summary>
    public class DALRALIX_SerialPort_Ctrl : Component
    {
        /// <summary>
        /// 组件容器
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region 常量定义

        /// <summary>
        /// 通信模式
        /// </summary>
        public enum COMM_Mode
        {
            /// <summary>
            /// 同步
            /// </summary>
            Synchronous = 1000,

            /// <summary>
            /// 异步
            /// </summary>
            Asynchronous = 1001,
        }


        /// <summary>
        /// Crc模式
        /// </summary>
        public enum CRC_Mode
        {
            /// <summary>
            /// 一般CRC
            /// </summary>
            Standard = 100,

            /// <summary>
            /// 自定义CRC
            /// </summary>
            DALRALIX_CRC = 101,

            /// <summary>
            /// 自定义无随机数CRC
            /// </summary>
            DALRALIX_NORANDOM_CRC = 102
        }
        #endregion


        #region 可配置属性
        /// <summary>
        /// 串口名称
        /// </summary>
        [Description("串口名称")]
        [Category("_串口设置")]
        public string _PortName
        {
            get;
            set;
        }

        /// <summary>
        /// 波特率
        /// </summary>
        [Category("_串口设置")]
        [Description("波特率")]
        public int _BaudRate
        {
            get;
            set;
        }

        /// <summary>
        /// 奇偶校验
        /// </summary>
        [Description("奇偶校验位")]
        [Category("_串口设置")]
        public Parity _Parity
        {
            get;
            set;
        }

        /// <summary>
        /// 数据位长度
        /// </summary>
        [Category("_串口设置")]
        [Description("数据位")]
        public int _DataBits
        {
            get;
            set;
        }

        /// <summary>
        /// 停止位
        /// </summary>
        [Category("_串口设置")]
        [Description("停止位")]
        public StopBits _StopBits
        {
            get;
            set;
        }

        /// <summary>
        /// 输入缓冲区大小
        /// </summary>
        [Description("输入缓冲区大小")]
        [Category("_串口设置")]
        public int _ReadBufferSize
        {
            get;
            set;
        }
        #endregion

        #region 外部文件
        /// <summary>
        /// 配置文件名称
        /// </summary>
        [Description("配置文件名称")]
        [Category("_配置文件")]
        public string _CfgFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 脚本文件名称
        /// </summary>
        [Category("_配置文件")]
        [Description("脚本文件名称")]
        public string _ScriptFileName
        {
            get;
            set;
        }

        #endregion 外部文件


        #region 通信配置属性
        
        /// <summary>
        /// 通信模式
        /// </summary>
        [Category("_通信设置")]
        [Description("通信模式")]
        public  COMM_Mode _CommMode
        {
            get;
            set;
        }

        /// <summary>
        /// 通信间隔时间（毫秒）
        /// </summary>
        [Description("通信间隔时间（毫秒）")]
        [Category("_通信设置")]
        public int _CommInterval
        {
            get;
            set;
        }

        /// <summary>
        /// ACK,CRC校验错误重试时间
        /// </summary>
        [Category("_通信设置")]
        [Description("重试次数")]
        public int _RetryCount
        {
            get;
            set;
        }

        /// <summary>
        /// CRC校验模式
        /// </summary>
        [Description("CRC模式")]
        [Category("_通信设置")]
        public CRC_Mode _CRCMode
        {
            get;
            set;
        }
        #endregion 通信配置属性

        #region 事件
        /// <summary>
        /// 接收数据事件
        /// </summary>
        [Description("接收数据事件")]
        [Category("_事件")]
        public event RecvEventHandler _RecvEvent;
        #endregion

   

        #region  私有变量
        /// <summary>
        /// 通信处理类
        /// </summary>
        private CommDataProc m_CommDataProc
        {
            get;
            set;
        }
      

        /// <summary>
        /// 串口
        /// </summary>
        private SerialPort m_SerialPort
        {
            get;
            set;
        }

        #endregion 私有变量

        #region 公开属性
        /// <summary>
        /// 数据容器
        /// </summary>
        [Browsable(false)]
        [Description("数据容器")]
        public volatile Dictionary<string, Dictionary<string, object>> _DataSet = new Dictionary<string, Dictionary<string, object>>();

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public DALRALIX_SerialPort_Ctrl()
        {
            // InitializeComponent is empty in this class, so components stays null and Dispose
            // skips it.
            InitializeComponent();
            // _PortName and _BaudRate get no default here and must be set before Init.
            _Parity = Parity.None;
            _DataBits = 8;
            _StopBits = StopBits.One;
            _CfgFileName = "SysConfig.conf";
            _ScriptFileName = "DecodeMethods.cs";
            _CommMode = COMM_Mode.Synchronous;

            // Stored as an enum; Init passes its numeric value to CommDataProc, 101 for this
            // default, and likewise 1000 for Synchronous.
            _CRCMode = CRC_Mode.DALRALIX_CRC;

            _CommInterval = 50;
            _RetryCount = 10;

            // Read buffer of 40,960,000 bytes, applied to the port in Init after the processor is
            // initialized.
            _ReadBufferSize = 40960000;
            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="container"></param>
        public DALRALIX_SerialPort_Ctrl(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            // The container takes ownership, so disposing the container disposes this component
            // and, through Dispose, stops processing and closes the port.
            InitializeComponent();
        }

        #endregion

        #region 公开方法
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            try
            {
                // SerialPort rejects a null port name or a baud rate of zero or less. The
                // exception is caught below and logged, and the port stays null.
                if (m_SerialPort == null)
                {
                    //初始化串口
                    m_SerialPort = new SerialPort(_PortName, _BaudRate, _Parity, _DataBits, _StopBits);
                }
                else if (!m_SerialPort.IsOpen)
                {
                    // Reached only when a port exists and is closed. An open port keeps its
                    // settings, so a change needs Stop, which discards the port, before Init.
                    m_SerialPort.PortName = _PortName;
                    m_SerialPort.BaudRate = _BaudRate;
                    m_SerialPort.Parity = _Parity;
                    m_SerialPort.DataBits = _DataBits;
                    m_SerialPort.StopBits = _StopBits;
                }


                // Built once from the current file names, modes and timing; later changes reach it
                // only after Stop. With the defaults this is CommDataProc("SysConfig.conf",
                // "DecodeMethods.cs", 1000, 101, 50, 10).
                if (m_CommDataProc == null)
                {
                    m_CommDataProc = new CommDataProc(_CfgFileName, _ScriptFileName, Convert.ToInt32(_CommMode), Convert.ToInt32(_CRCMode), _CommInterval, _RetryCount);

                }

                // The port is handed over before its buffer size is set below, and every Init
                // passes the same _DataSet instance.
                m_CommDataProc.Init(m_SerialPort, _DataSet);

                // SerialPort rejects a size of zero or less. Any exception here or earlier is
                // logged by the catch, and InitEvents is then skipped for that call.
                m_SerialPort.ReadBufferSize = _ReadBufferSize;
              
                // The handler is added once, however often Init runs without Stop.
                InitEvents();
                
            }
            catch (Exception ex)
            {
                // Init never rethrows, so failures show only in the log and through CheckState or
                // the guarded methods returning quietly.
                Log.Critical(string.Format("通信组件初始化失败，Ex:{0}", ex.Message));
            }
        }

        /// <summary>
        ///  开启数据处理
        /// </summary>
        public void Start()
        {
            if (m_CommDataProc == null)
            {
                return;
            }
            // Calls before Init or after Stop have no effect.
            m_CommDataProc.Start();
        }


        /// <summary>
        /// 暂停数据处理
        /// </summary>
        public void Pause()
        {
            if (m_CommDataProc == null)
            {
                return;
            }
            m_CommDataProc.Pause();
        }

        /// <summary>
        /// 停止数据处理
        /// </summary>
        public void Stop()
        {
            if (m_CommDataProc != null)
            {
                // The processor, which was handed the port in Init, is stopped before that port is
                // closed. Both references are then cleared, so a second Stop does nothing and the
                // next Init rebuilds both.
                m_CommDataProc.Stop();
                m_CommDataProc = null;
            }
            if (m_SerialPort != null )
            {
                // Close on a port that is not open does not throw, so Stop also works when Init
                // never opened the port.
                m_SerialPort.Close();
                m_SerialPort = null;
            }
        }

        /// <summary>
        ///  发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="name">是否启用固定周期函数</param>
        /// <param name="recvDataLen">接收通信长度</param>
        /// <param name="timeout">手动发送，超时时间</param>
        public void SendData(byte[] data, string name = "", ushort recvDataLen = 0,int timeout = -1)
        {
            // Without a processor the data is dropped without any error. The defaults pass an
            // empty name, 0 as the receive length and -1 as the timeout through unchanged.
            if (m_CommDataProc == null)
            {
                return;
            }
            m_CommDataProc.SendData(data,name, recvDataLen, timeout);

        }

        /// <summary>
        /// 手动发送
        /// </summary>
        /// <param name="ID">站号</param>
        /// <param name="funcCode">功能码</param>
        /// <param name="addr">地址</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="data">数据体</param>
        /// <param name="name">是否启用固定周期函数</param>
        /// <param name="recvDataLen">接收通信长度</param>
        /// <param name="timeout">手动发送，超时时间</param>
        public void SendData(byte ID, Int16 funcCode, Int16 addr, Int16 dataLen, byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            // Same guard as the raw overload; station number, function code, address, length and
            // data are forwarded unchanged.
            if (m_CommDataProc == null)
            {
                return;
            }
            m_CommDataProc.SendData(ID, funcCode, addr, dataLen, data,name, recvDataLen, timeout);
        }


        /// <summary>
        /// 屏蔽事件
        /// </summary>
        public void DisableEvent()
        {
            // DisableEvent and StopManualSend below are no-ops before Init or after Stop.
            if (m_CommDataProc == null)
            {
                return;
            }
            m_CommDataProc.DisableEvent();
        }

        /// <summary>
        /// 停止手动发送
        /// </summary>
        public void StopManualSend()
        {
            if (m_CommDataProc == null)
            {
                return;
            }
            m_CommDataProc.StopManualSend();
        }

        /// <summary>
        /// 检查串口状态
        /// </summary>
        /// <returns></returns>
        public bool CheckState()
        {
            // Reports only whether the port is open, not whether replies arrive; GetCommState
            // gives the processor's own state.
            if (m_SerialPort == null)
            {
                return false;
            }
            return m_SerialPort.IsOpen;
        }

        /// <summary>
        /// These counters read 0 whenever no processor exists, so after Stop they show 0 until the
        /// next Init.
        /// </summary>
        public int GetSendCount()
        {
            if (m_CommDataProc == null)
            {
                return 0;
            }
            return m_CommDataProc.SendCount;
        }

        public int GetRecvCount()
        {
            if (m_CommDataProc == null)
            {
                return 0;
            }
            return m_CommDataProc.RecvCount;
        }

        public int GetErrorCount()
        {
            if (m_CommDataProc == null)
            {
                return 0;
            }
            return m_CommDataProc.ErrorCount;
        }

        /// <summary>
        /// Returns false both when the processor reports no communication and when there is no
        /// processor.
        /// </summary>
        public bool GetCommState()
        {
            if (m_CommDataProc == null)
            {
                return false;
            }
            return m_CommDataProc.CommState;
        }

        public UInt16 GetRandomNum()
        {
            if (m_CommDataProc == null)
            {
                return 0;
            }
            return m_CommDataProc.RandomNum;
        }

        /// <summary>
        /// Returns null before Init and after Stop. Otherwise it returns the live port, the same
        /// object handed to CommDataProc, so changing or closing it affects running processing.
        /// </summary>
        public SerialPort GetSerialPort()
        {
            return m_SerialPort;
        }
        #endregion  公开方法

        #region private函数
        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            // Removing a handler that is not subscribed does nothing, so this pair leaves exactly
            // one subscription whichever Init runs it.
            m_CommDataProc.RecvEvent -= m_CommDataProc_RecvEvent;
            m_CommDataProc.RecvEvent += m_CommDataProc_RecvEvent;

        }
   

        /// <summary>
        /// 数据接收事件
        /// </summary>
        /// <param name="args"></param>
        private void m_CommDataProc_RecvEvent(RecvEventArgs args)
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
            // components is never created in this class, so on disposal only the Stop below does
            // work.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // A component disposed while running releases its processor and port.
            if (disposing)
            {
                Stop();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
