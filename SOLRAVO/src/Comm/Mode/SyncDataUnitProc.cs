/*
 * Polls the configured serial data units in turn on a background thread. For each enabled unit it
 * sends a read request built by SerialProtocolDataProc, waits for the reply and decodes it into
 * the shared data set. Start rebuilds the protocol processor, the counters and the wait handle
 * before it launches the thread. A manual SendData sets m_IsSendData, which makes the poll loop
 * wait on m_AutoReset for that reply. While the flag is set, replies read by DeCodeRecvData go to
 * receive-event subscribers instead of being decoded. Five failed units in a row trigger a new
 * address search through ReSetParams.
 */
using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using SOLRAVO.Config;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace SOLRAVO.Comm.Mode
{ 
    /// <summary>
    /// 串口轮询同步类
    /// </summary>
    public class SyncDataUnitProc : CommDataProcBase
    {
        #region 属性
        private string m_CurrSectionName { get; set; }
        #endregion

        #region 构造
        /// <summary>
        /// All arguments go to the base unchanged; polling begins only when Start is called.
        /// </summary>
        public SyncDataUnitProc(Dictionary<string, Dictionary<string, object>> dataSet, Dictionary<string, SerialCommDataUnit> sysConfigSets, CSScriptHelper scriptHelper,
            SerialPort serialPort, int commInterval, int retryCount, int crcMode)
           : base(dataSet, sysConfigSets, scriptHelper, serialPort, commInterval, retryCount, crcMode)
        {
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 开始轮询
        /// </summary>
        public override void Start()
        {
            base.Start();
            CommStart();
        }

        /// <summary>
        /// 发送指定的数据
        /// </summary>
        /// <param name="data"></param>
        public override void SendData(byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1)
        {
            try
            {
                // If the port cannot be opened the send is dropped without notice: no flag, name
                // or timeout changes and nothing is counted.
                if (OpenSerialPort() == false)
                {
                    return;
                }
                // These fields mark a manual send as pending, so the poll thread waits up to
                // m_TimeOut on m_AutoReset before its next unit; the default timeout of -1 makes
                // that wait unbounded until the handle is set.
                m_IsSendData = true;
                m_SendDataName = name;
                m_ChkRecvDataLen = recvDataLen;
                m_TimeOut = timeout;
                Log.Info(string.Format("发送数据：{0}", data.ConvertBytesToString()));
                // Stale bytes are discarded before writing, so the next read holds only the reply
                // to this frame.
                m_SerialPort.DiscardInBuffer();
                m_SerialPort.Write(data, 0, data.Length);
                m_SendCount++;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("发送数据[{0}]失败，ex:{1}", data.ConvertBytesToString(), ex.Message));
                // Setting the handle releases a poll thread that is waiting for this send's reply,
                // so a failed write does not hold up polling for the whole timeout.
                m_AutoReset.Set();
            }
        }

        /// <summary>
        /// 接收数据处理
        /// </summary>
        public override void RecvData()
        {
            // Bytes are read only while a manual send is pending; otherwise this method leaves the
            // port buffer for DeCodeRecvData.
            if (m_IsSendData == true)
            {
                byte[] recvData = new byte[m_SerialPort.BytesToRead];
                m_SerialPort.Read(recvData, 0, recvData.Length);
                Log.Info(string.Format("接收的数据：{0}", recvData.ConvertBytesToString()));
                // m_RecvCount counts every read, including empty ones, which also raise
                // m_ErrorCount.
                m_RecvCount++;
                if (recvData == null || recvData.Length == 0)
                {
                    m_ErrorCount++;
                    return;
                }
                m_RecvEventProc.RecvEventHandler(new RecvEventArgs() { Name = m_SendDataName, RecvData = recvData });
            }

        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 轮询开始
        /// </summary>
        private void CommStart()
        {
            // A poll thread left by Pause or an earlier Start ends before the next one starts, so
            // only one thread polls.
            if (m_CommunicationThread != null && m_CommunicationThread.IsAlive)
            {
                // Clearing IsRunning and setting the handle wake a thread blocked in WaitOne, so
                // Join returns after the current step instead of after a full wait.
                IsRunning = false;
                m_AutoReset.Set();
                m_CommunicationThread.Join();
            }
            IsRunning = true;

            //协议解析
            m_CheckRandomNum = (ushort)new Random().Next(); 
            // The processor is rebuilt with the new random number and bound to the shared data set
            // before the thread starts, because GetReadData and UnCode read both.
            m_ProtocolDataProc = new SerialProtocolDataProc(m_CheckRandomNum, m_CrcMode, m_CSScriptHelper);
            m_ProtocolDataProc.InitDataSet(m_DataSet);

            // A new handle drops any signal left over from an earlier run; the counters restart at
            // zero for this run.
            m_AutoReset = new AutoResetEvent(false);
            m_ExceptionCount = 0;
            m_SendCount = 0;
            m_RecvCount = 0;
            m_ErrorCount = 0;
            m_CommunicationThread = new Thread(BeginSendData);
            m_CommunicationThread.Start();
        }
         
        /// <summary>
        /// 开始通讯
        /// </summary>
        private void BeginSendData()
        {
            m_RestartCount = 0;
            while (IsRunning == true) //使用布尔变量判断线程是否通讯
            {
                try
                {
                    // While the port is closed the thread waits one interval and tries again; a
                    // Set on the handle cuts the wait short.
                    if (OpenSerialPort() == false)
                    {
                        m_AutoReset.WaitOne(m_CommInterval);
                        continue;
                    }

                    // Each key is one section, polled in dictionary order; a break ends the pass,
                    // and the next while iteration starts again from the first key.
                    foreach (var item in m_SysConfigSets.Keys)
                    {
                        if (OpenSerialPort() == false)
                        {
                            m_AutoReset.WaitOne(m_CommInterval);
                            break;
                        }

                        // A pending manual send pauses polling until its reply arrives or
                        // m_TimeOut expires, so the poll request does not collide with it on the
                        // port.
                        if (m_IsSendData == true)
                        {
                            m_AutoReset.WaitOne(m_TimeOut);
                            ClearManualSend();
                        }

                        // After five failed units in a row, ReSetParams re-enables reg_CheckNum
                        // with DeviceID 0 and the pass starts again from the first key.
                        if (m_RestartCount >= 5)
                        {
                            m_ProtocolDataProc.ReSetParams(m_SysConfigSets);
                            m_RestartCount = 0;
                            break;
                        }

                        SerialCommDataUnit dataUnit = m_SysConfigSets[item];
                        // Units disabled by SpecialHandle are skipped, so finished sections are
                        // not polled again.
                        if (dataUnit.SendParamItem.Enable == true)
                        {
                            m_SerialPort.DiscardInBuffer();
                            byte[] sendData = m_ProtocolDataProc.GetReadData(dataUnit);
                            Log.Info(string.Format("发送数据：{0}", sendData.ConvertBytesToString()));
                            m_SerialPort.Write(sendData, 0, sendData.Length);
                            m_SendCount++;
                            // The thread waits one interval for the reply before DeCodeRecvData
                            // checks the buffer.
                            m_AutoReset.WaitOne(m_CommInterval);
                            // A success resets the failure run and a failure extends it, so only
                            // consecutive failures reach the limit of five.
                            if (DeCodeRecvData(dataUnit) == true)
                            {
                                m_CommState = true;
                                m_RestartCount = 0;
                            }
                            else
                            {
                                m_CommState = false;
                                m_RestartCount++;
                            }
                            if (m_SysConfigSets.Count == 0)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // m_ExceptionCount is reset only in CommStart, so the loop stops after
                    // m_RetryCount exceptions in total for the run, e.g. after 3 exceptions with a
                    // retry count of 3.
                    m_ExceptionCount++;
                    if (m_ExceptionCount >= m_RetryCount)
                    {
                        IsRunning = false;
                    }
                    Log.Error(string.Format("通讯轮询异常，重试{0}，Ex:{1}", m_ExceptionCount, ex.Message));
                    Thread.Sleep(m_CommInterval);
                }
            }
            m_CommunicationThread.Abort();
        }


        /// <summary>
        /// 解析接收数据
        /// </summary>
        /// <param name="dataUnit"></param>
        private bool DeCodeRecvData(SerialCommDataUnit dataUnit)
        {
            try
            {
                int loopCount = 5;
                while (loopCount >0)
                {
                    if (m_SerialPort.IsOpen == false)
                    {
                        return false;
                    }
                    // A complete reply holds at least a 3-byte header plus two bytes per register,
                    // e.g. 23 bytes for DataLen 10; the two CRC bytes that UnCode checks are not
                    // required here.
                    if (m_SerialPort.BytesToRead >= dataUnit.SendParamItem.DataLen*2 + 3)
                    {
                        break;
                    }
                    else if (m_SerialPort.BytesToRead > 0)
                    {
                        // A partial reply is counted as received and then discarded before the
                        // request is sent again.
                        m_RecvCount++;
                    }
                    m_SerialPort.DiscardInBuffer();
                    byte[] sendData = m_ProtocolDataProc.GetReadData(dataUnit);
                    Log.Info(string.Format("发送数据：{0}", sendData.ConvertBytesToString()));
                    m_SerialPort.Write(sendData, 0, sendData.Length);
                    m_SendCount++;
                    loopCount--;
                    // Each retry waits one interval longer than the last: 2, 3, 4, 5 and then 6
                    // intervals across the five resends, after which the unit counts as an error
                    // and fails.
                    m_AutoReset.WaitOne(m_CommInterval * (6- loopCount));
                    if (loopCount == 0)
                    {
                        m_ErrorCount++;
                        return false;
                    }
                }
 
                // Everything in the buffer is read, which may include bytes past the expected
                // length.
                byte[] recvData = new byte[m_SerialPort.BytesToRead];
                m_SerialPort.Read(recvData, 0, recvData.Length);
                Log.Info(string.Format("接收的数据：{0}", recvData.ConvertBytesToString()));
                m_RecvCount++;
                // While a manual send is pending, the reply goes to event subscribers under the
                // send's name instead of being decoded into the data set.
                if (m_IsSendData == true)
                {
                    m_RecvEventProc.RecvEventHandler(new RecvEventArgs() { Name = m_SendDataName, RecvData = recvData });
                }
                else
                {
                    m_ProtocolDataProc.UnCode(recvData, dataUnit); 
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("通讯数据解析异常，Ex:{0}", ex.Message));
                // An exception here only makes this unit fail for the caller; it does not raise
                // the loop's exception count.
                return false;
            }
        }
        #endregion
    }
}
