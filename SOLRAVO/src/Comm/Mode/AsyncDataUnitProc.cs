using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using SOLRAVO.Config;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace SOLRAVO.Comm.Mode
{
    /// <summary>
    /// 串口异步类：不轮询，设备主动上报的帧按 RegStartAddr 匹配小段后解析。Manual sends work as in
    /// the synchronous class, whose SendData this one shares; one that gets no reply within its
    /// timeout ends when the next frame arrives, and that frame is decoded.
    /// </summary>
    public class AsyncDataUnitProc : SyncDataUnitProc
    {
        private DateTime m_SendTime;

        public AsyncDataUnitProc(Dictionary<string, Dictionary<string, object>> dataSet, Dictionary<string, SerialCommDataUnit> sysConfigSets, CSScriptHelper scriptHelper,
            SerialPort serialPort, int commInterval, int retryCount, int crcMode)
           : base(dataSet, sysConfigSets, scriptHelper, serialPort, commInterval, retryCount, crcMode)
        {
        }

        /// <summary>
        /// 开始接收解析
        /// </summary>
        public override void Start()
        {
            IsRunning = true;
            OpenSerialPort();
        }

        public override void SendData(byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            m_SendTime = DateTime.Now;
            base.SendData(data, name, recvDataLen, timeout);
        }

        /// <summary>
        /// 接收数据：手动发送等待中交给接收事件，否则按配置解析
        /// </summary>
        public override void RecvData()
        {
            byte[] recvData = new byte[m_SerialPort.BytesToRead];
            m_SerialPort.Read(recvData, 0, recvData.Length);
            Log.Info(string.Format("接收的数据：{0}", recvData.ConvertBytesToString()));
            m_RecvCount++;
            if (m_IsSendData == true && m_TimeOut >= 0 && (DateTime.Now - m_SendTime).TotalMilliseconds > m_TimeOut)
            {
                ClearManualSend();
            }
            if (m_IsSendData == true)
            {
                m_RecvEventProc.RecvEventHandler(new RecvEventArgs() { Name = m_SendDataName, RecvData = recvData });
            }
            else if (IsRunning == true)
            {
                m_ProtocolDataProc.UnCode(recvData, m_SysConfigSets);
                m_CommState = true;
            }
        }
    }
}
