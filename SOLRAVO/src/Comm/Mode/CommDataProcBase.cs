/*
 * Holds the state and threads shared by the serial subclasses: the port, the configuration and
 * data set, the protocol decoder, the counters and the state of a manual send. The constructor
 * builds the decoder, clears any manual send and starts a receive thread that runs until Stop.
 * That thread checks the port every 10 ms and calls the subclass's RecvData once the byte count
 * has stayed the same for one tick. A reply to a manual send goes through RecvEventProc, which
 * raises RecvEvent, ends the send and signals m_AutoReset, the event a poll loop waits on; Pause,
 * Stop and StopManualSend signal it as well.
 */
using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using SOLRAVO.Config;
using SOLRAVO.Interface;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace SOLRAVO.Comm.Mode
{
    /// <summary>
    /// 串口通讯数据处理基类。Mono raises no SerialPort.DataReceived, so a receive thread of this
    /// class calls RecvData once a frame has arrived (no new byte for one 10 ms tick).
    /// </summary>
    public abstract class CommDataProcBase : ICommDataProc
    {
        #region 属性
        protected SerialPort m_SerialPort { get; set; }

        protected Dictionary<string, Dictionary<string, object>> m_DataSet { get; set; }

        protected Dictionary<string, SerialCommDataUnit> m_SysConfigSets { get; set; }

        protected CSScriptHelper m_CSScriptHelper { get; set; }

        protected SerialProtocolDataProc m_ProtocolDataProc { get; set; }

        protected ushort m_CheckRandomNum { get; set; }

        protected int m_CrcMode { get; set; }

        protected int m_CommInterval { get; set; }

        protected int m_RetryCount { get; set; }

        /// <summary>
        /// Auto-reset: each Set releases one waiter and resets itself, and a Set given while nobody
        /// waits is kept for the next wait.
        /// </summary>
        protected AutoResetEvent m_AutoReset { get; set; }

        protected Thread m_CommunicationThread { get; set; }

        /// <summary>
        /// volatile because callers write it while the communication and receive threads read it.
        /// </summary>
        protected volatile bool IsRunning;

        protected int m_SendCount { get; set; }

        protected int m_RecvCount { get; set; }

        protected int m_ErrorCount { get; set; }

        protected bool m_CommState { get; set; }

        protected int m_RestartCount { get; set; }

        protected int m_ExceptionCount { get; set; }

        /// <summary>
        /// 手动发送等待回复中
        /// </summary>
        protected volatile bool m_IsSendData;

        protected string m_SendDataName { get; set; }

        protected ushort m_ChkRecvDataLen { get; set; }

        protected int m_TimeOut { get; set; }

        /// <summary>
        /// Raises RecvEvent with the reply to a manual send, then ends that send and wakes the poll
        /// loop waiting for it.
        /// </summary>
        protected RecvEventProc m_RecvEventProc { get; set; }

        private Thread m_RecvThread { get; set; }

        /// <summary>
        /// Set by Stop: the receive thread ends and the port is never opened again.
        /// </summary>
        private volatile bool m_IsStopped;
        #endregion

        #region 构造
        protected CommDataProcBase(Dictionary<string, Dictionary<string, object>> dataSet, Dictionary<string, SerialCommDataUnit> sysConfigSets,
            CSScriptHelper scriptHelper, SerialPort serialPort, int commInterval, int retryCount, int crcMode)
        {
            m_DataSet = dataSet;
            m_SysConfigSets = sysConfigSets;
            m_CSScriptHelper = scriptHelper;
            m_SerialPort = serialPort;
            m_CommInterval = commInterval;
            m_RetryCount = retryCount;
            m_CrcMode = crcMode;
            m_AutoReset = new AutoResetEvent(false);
            m_ProtocolDataProc = new SerialProtocolDataProc(m_CheckRandomNum, m_CrcMode, m_CSScriptHelper);
            // The decoder adds its entries to the shared data set as soon as this object is built.
            m_ProtocolDataProc.InitDataSet(m_DataSet);
            // Runs after every reply handed to RecvEventProc, whether or not a handler is
            // subscribed or events are disabled, so a manual send ends once its reply arrives.
            m_RecvEventProc = new RecvEventProc(() =>
            {
                ClearManualSend();
                m_AutoReset.Set();
            });
            // Starts with no manual send pending and a timeout of -1, which the asynchronous
            // subclass reads as no timeout.
            ClearManualSend();

            // Started before Start opens the port; until then it sees a closed port and counts 0
            // bytes.
            m_RecvThread = new Thread(BeginRecvData);
            m_RecvThread.IsBackground = true;
            m_RecvThread.Start();
        }
        #endregion

        #region 公共方法
        public event RecvEventHandler RecvEvent
        {
            // Subscriptions go to RecvEventProc, which skips its handlers after DisableEvent.
            add { m_RecvEventProc.RecvEvent += value; }
            remove { m_RecvEventProc.RecvEvent -= value; }
        }

        public virtual void Start()
        {
            OpenSerialPort();
        }

        public virtual void Pause()
        {
            // Set wakes a poll loop blocked on the event so it sees IsRunning as false; the
            // receive thread keeps running.
            IsRunning = false;
            m_AutoReset.Set();
        }

        public virtual void Stop()
        {
            IsRunning = false;
            // The base Stop leaves the port as it is; it ends the receive thread, waiting up to
            // 1000 ms, and m_IsStopped keeps OpenSerialPort from opening the port again.
            m_IsStopped = true;
            m_AutoReset.Set();
            m_RecvThread.Join(1000);
        }

        public void StopManualSend()
        {
            ClearManualSend();
            m_AutoReset.Set();
        }

        public abstract void SendData(byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1);

        /// <summary>
        /// Sends ID, the function code as one byte, address and length as big-endian words, then the
        /// data, then the CRC low byte first, as SerialProtocolDataProc.GetReadData appends it.
        /// </summary>
        public void SendData(byte ID, short funcCode, short addr, short dataLen, byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            // Example: ID 1, function 3, address 0x000A and length 2 give 01 03 00 0A 00 02 before
            // the data and CRC.
            List<byte> frame = new List<byte> { ID, (byte)funcCode, (byte)(addr >> 8), (byte)addr,
                (byte)(dataLen >> 8), (byte)dataLen };
            if (data != null)
            {
                frame.AddRange(data);
            }
            ushort crcData;
            // The CRC covers every byte built so far, the header and the data.
            CRCHelper.GetCRCSum(m_CrcMode, frame.ToArray(), frame.Count, m_CheckRandomNum, out crcData);
            // Low byte first, so a CRC of 0x1234 appends 34 and then 12.
            frame.Add(Convert.ToByte(crcData & 0x00FF));
            frame.Add(Convert.ToByte((crcData & 0xFF00) >> 8));
            SendData(frame.ToArray(), name, recvDataLen, timeout);
        }

        public abstract void RecvData();

        public void DisableEvent()
        {
            m_RecvEventProc.Disabled = true;
        }

        public int GetSendCount()
        {
            return m_SendCount;
        }

        public int GetRecvCount()
        {
            return m_RecvCount;
        }

        public int GetErrorCount()
        {
            return m_ErrorCount;
        }

        public bool GetCommState()
        {
            return m_CommState;
        }

        public ushort GetRandomNum()
        {
            return m_CheckRandomNum;
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 打开串口，失败时记录日志；Stop 之后不再打开
        /// </summary>
        protected bool OpenSerialPort()
        {
            try
            {
                // Checked first, so any open requested after Stop is refused, whatever state the
                // port is in.
                if (m_IsStopped)
                {
                    return false;
                }
                if (!m_SerialPort.IsOpen)
                {
                    m_SerialPort.Open();
                }
                // Returns the port's actual state, which is also true when it was already open.
                return m_SerialPort.IsOpen;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("打开串口{0}失败，Ex:{1}", m_SerialPort.PortName, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// 清除手动发送状态
        /// </summary>
        protected void ClearManualSend()
        {
            // Called from callers and from the reply callback on the receive thread; m_IsSendData
            // is volatile so a poll loop sees it cleared.
            m_IsSendData = false;
            m_SendDataName = string.Empty;
            m_ChkRecvDataLen = 0;
            m_TimeOut = -1;
        }

        private void BeginRecvData()
        {
            int lastCount = 0;
            while (!m_IsStopped)
            {
                // A frame counts as complete when two checks 10 ms apart show the same non-zero
                // count: 5 then 5 calls RecvData, while 5 then 8 waits another tick.
                Thread.Sleep(10);
                try
                {
                    int count = m_SerialPort.IsOpen ? m_SerialPort.BytesToRead : 0;
                    if (count > 0 && count == lastCount)
                    {
                        RecvData();
                        // Read again after RecvData, so bytes that arrived during decoding need
                        // another stable tick before they count as a frame.
                        count = m_SerialPort.BytesToRead;
                    }
                    lastCount = count;
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("串口接收异常，Ex:{0}", ex.Message));
                    // Resetting lastCount makes the next tick start a new stability check.
                    lastCount = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// 接收事件的持有者
        /// </summary>
        protected class RecvEventProc
        {
            /// <summary>
            /// Supplied by the owner and run after every reply handled here.
            /// </summary>
            private readonly Action m_Replied;

            public event RecvEventHandler RecvEvent;

            public bool Disabled { get; set; }

            public RecvEventProc(Action replied)
            {
                m_Replied = replied;
            }

            public void RecvEventHandler(RecvEventArgs args)
            {
                // Handlers run on the thread that calls RecvEventHandler, which for
                // AsyncDataUnitProc is the receive thread.
                if (!Disabled && RecvEvent != null)
                {
                    RecvEvent(args);
                }
                m_Replied();
            }
        }
    }
}
