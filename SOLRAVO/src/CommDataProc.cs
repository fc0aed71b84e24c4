/*
 * Wraps one serial data processor. The constructor reads the serial sections of the config file
 * and loads the script helper. Init adds every section's properties to the caller's data set and
 * asks CommDataProcFactory for a processor built from the stored mode, CRC mode, interval and
 * retry count. Every later member only forwards to that processor, so Init must run before Start,
 * SendData, the counters or any other member, or they throw on the null field.
 */
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using SOLRAVO.Comm.Mode;
using SOLRAVO.Config;
using SOLRAVO.Interface;
using System.Collections.Generic;
using System.IO.Ports;

namespace SOLRAVO
{
    /// <summary>
    /// 串口通讯处理：读取配置文件和脚本，按通讯模式创建数据处理类
    /// </summary>
    public class CommDataProc
    {
        /// <summary>
        /// Maps each section name to its send parameters and receive items. It is read once in the
        /// constructor and reused on every Init.
        /// </summary>
        private Dictionary<string, SerialCommDataUnit> m_SysConfigSets { get; set; }

        private CSScriptHelper m_CSScriptHelper { get; set; }

        private int m_CommMode { get; set; }

        private int m_CrcMode { get; set; }

        private int m_CommInterval { get; set; }

        private int m_RetryCount { get; set; }

        private ICommDataProc m_DataProc { get; set; }

        /// <summary>
        /// 手动发送的回复
        /// </summary>
        public event RecvEventHandler RecvEvent;

        /// <summary>
        /// A missing or malformed config file raises here, at construction, not at Init.
        /// </summary>
        public CommDataProc(string cfgFileName, string scriptFileName, int commMode, int crcMode, int commInterval, int retryCount)
        {
            m_SysConfigSets = SysConfigFile.ReadSerial(cfgFileName);
            m_CSScriptHelper = new CSScriptHelper(scriptFileName);
            m_CommMode = commMode;
            m_CrcMode = crcMode;
            m_CommInterval = commInterval;
            m_RetryCount = retryCount;
        }

        /// <summary>
        /// 把每个小段和属性放入数据容器，并创建数据处理类
        /// </summary>
        public void Init(SerialPort serialPort, Dictionary<string, Dictionary<string, object>> dataSet)
        {
            // The fill runs before the check below, so a repeated Init still adds entries to the
            // dataSet it is given, while the processor keeps the dataSet, port and settings from
            // the first call.
            foreach (SerialCommDataUnit unit in m_SysConfigSets.Values)
            {
                SysConfigFile.FillDataSet(dataSet, unit.SendParamItem.SectionName, unit.RecvParamItems);
            }
            // Built once, so that a repeated Init leaves no earlier processor running.
            if (m_DataProc != null)
            {
                return;
            }
            m_DataProc = CommDataProcFactory.CreateCommDataProc(m_CommMode, dataSet, m_SysConfigSets, m_CSScriptHelper, serialPort,
                m_CommInterval, m_RetryCount, m_CrcMode);
            // RecvEvent is read when each reply arrives, not when Init runs, so handlers added
            // after Init still get replies; with no handler the reply is dropped.
            m_DataProc.RecvEvent += args =>
            {
                if (RecvEvent != null)
                {
                    RecvEvent(args);
                }
            };
        }

        public void Start()
        {
            m_DataProc.Start();
        }

        public void Pause()
        {
            m_DataProc.Pause();
        }

        public void Stop()
        {
            m_DataProc.Stop();
        }

        public void SendData(byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            m_DataProc.SendData(data, name, recvDataLen, timeout);
        }

        public void SendData(byte ID, short funcCode, short addr, short dataLen, byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            m_DataProc.SendData(ID, funcCode, addr, dataLen, data, name, recvDataLen, timeout);
        }

        public void DisableEvent()
        {
            m_DataProc.DisableEvent();
        }

        public void StopManualSend()
        {
            m_DataProc.StopManualSend();
        }

        /// <summary>
        /// Like the members above, these read through the processor and throw before Init has run.
        /// </summary>
        public int SendCount { get { return m_DataProc.GetSendCount(); } }

        public int RecvCount { get { return m_DataProc.GetRecvCount(); } }

        public int ErrorCount { get { return m_DataProc.GetErrorCount(); } }

        public bool CommState { get { return m_DataProc.GetCommState(); } }

        public ushort RandomNum { get { return m_DataProc.GetRandomNum(); } }
    }
}
