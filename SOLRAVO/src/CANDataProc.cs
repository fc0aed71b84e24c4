/*
 * Drives one channel of a CAN card through ControlCAN.dll. The constructor reads the frame
 * configuration and the script path, Init builds the protocol decoder and registers every section
 * in the shared data set, and Start opens, initializes and starts the channel before launching a
 * background loop. Init has to run before Start, since the loop uses the decoder that Init
 * creates. Each pass of the loop sends the read frame of every section that has send data, fetches
 * up to 100 received frames, hands each to the decoder, raises RecvEvent with the frame ID and
 * payload, then sleeps for the configured interval. Stop clears the running flag, waits up to a
 * second for the loop and closes the device.
 */
using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Data;
using SOLRAVO.Comm.Events;
using SOLRAVO.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLRAVO
{
    /// <summary>
    /// CAN通讯处理：通过 ControlCAN.dll 打开并启动CAN卡，周期发送各小段的帧，解析接收到的帧
    /// </summary>
    public class CANDataProc
    {
        #region ControlCAN.dll
        /// <summary>
        /// The code treats a return of 1 from these calls as success, and uint.MaxValue from the
        /// two receive calls as an error.
        /// </summary>
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_CloseDevice(uint DeviceType, uint DeviceInd);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_InitCAN(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_INIT_CONFIG pInitConfig);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_GetReceiveNum(uint DeviceType, uint DeviceInd, uint CANInd);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Transmit(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_CAN_OBJ pSend, uint Len);

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Receive(uint DeviceType, uint DeviceInd, uint CANInd, IntPtr pReceive, uint Len, int WaitTime);
        #endregion

        /// <summary>
        /// 支持的波特率及其 Timing0/Timing1 值
        /// </summary>
        public static readonly Dictionary<string, byte[]> BaudRates = new Dictionary<string, byte[]>
        {
            { "5Kbps", new byte[] { 0xBF, 0xFF } },
            { "10Kbps", new byte[] { 0x31, 0x1C } },
            { "20Kbps", new byte[] { 0x18, 0x1C } },
            { "40Kbps", new byte[] { 0x87, 0xFF } },
            { "50Kbps", new byte[] { 0x09, 0x1C } },
            { "80Kbps", new byte[] { 0x83, 0xFF } },
            { "100Kbps", new byte[] { 0x04, 0x1C } },
            { "125Kbps", new byte[] { 0x03, 0x1C } },
            { "200Kbps", new byte[] { 0x81, 0xFA } },
            { "250Kbps", new byte[] { 0x01, 0x1C } },
            { "400Kbps", new byte[] { 0x80, 0xFA } },
            { "500Kbps", new byte[] { 0x00, 0x1C } },
            { "666Kbps", new byte[] { 0x80, 0xB6 } },
            { "800Kbps", new byte[] { 0x00, 0x16 } },
            { "1000Kbps", new byte[] { 0x00, 0x14 } },
        };

        /// <summary>
        /// Capacity, in frames, of the unmanaged receive buffer, and the most frames one
        /// VCI_Receive call is asked for.
        /// </summary>
        private const int RecvBufferCount = 100;

        private string m_BaudRate { get; set; }
        private uint m_DeviceType { get; set; }
        private uint m_DeviceIndex { get; set; }
        private uint m_CANIndex { get; set; }
        private uint m_Reserved { get; set; }
        private byte m_Filter { get; set; }
        private int m_CommInterval { get; set; }

        private Dictionary<string, CANCommDataUnit> m_SysConfigSets { get; set; }

        private CSScriptHelper m_CSScriptHelper { get; set; }

        private CANProtocolDataProc m_ProtocolDataProc { get; set; }

        private Thread m_CommunicationThread { get; set; }

        /// <summary>
        /// volatile because Start and Stop write it on the caller's thread while the loop thread
        /// reads it on every pass.
        /// </summary>
        private volatile bool m_IsRunning;

        /// <summary>
        /// 接收到的每一帧（Name为帧ID）
        /// </summary>
        public event RecvEventHandler RecvEvent;

        /// <summary>
        /// The configuration is read here; the script is only resolved to a path, and
        /// CSScriptHelper compiles it on first use.
        /// </summary>
        public CANDataProc(string baudRate, uint deviceType, uint deviceIndex, uint canIndex, uint reserved, byte filter,
            string cfgFileName, string scriptFileName, int commInterval)
        {
            m_BaudRate = baudRate;
            m_DeviceType = deviceType;
            m_DeviceIndex = deviceIndex;
            m_CANIndex = canIndex;
            m_Reserved = reserved;
            m_Filter = filter;
            m_CommInterval = commInterval;
            m_SysConfigSets = SysConfigFile.ReadCan(cfgFileName);
            m_CSScriptHelper = new CSScriptHelper(scriptFileName);
        }

        /// <summary>
        /// 把每个小段和属性放入数据容器
        /// </summary>
        public void Init(Dictionary<string, Dictionary<string, object>> dataSet)
        {
            // Each unit's receive items are filed in the data set under the section name of its
            // send item.
            foreach (CANCommDataUnit unit in m_SysConfigSets.Values)
            {
                SysConfigFile.FillDataSet(dataSet, unit.SendParamItem.SectionName, unit.RecvParamItems);
            }
            // The loop in BeginCommunication calls this decoder, so Init has to run before Start.
            m_ProtocolDataProc = new CANProtocolDataProc(m_SysConfigSets, m_CSScriptHelper);
            m_ProtocolDataProc.InitDataSet(dataSet);
        }

        /// <summary>
        /// 打开、初始化并启动CAN卡，开始周期收发
        /// </summary>
        public void Start()
        {
            byte[] timing;
            // A second Start while running returns at once, so only one loop thread exists.
            if (m_IsRunning)
            {
                return;
            }
            // A null or unknown rate name is logged and the card is not opened; the name must
            // match a key exactly, such as "500Kbps".
            if (m_BaudRate == null || !BaudRates.TryGetValue(m_BaudRate, out timing))
            {
                Log.Error(string.Format("Unknown CAN baud rate: {0}", m_BaudRate));
                return;
            }
            try
            {
                if (VCI_OpenDevice(m_DeviceType, m_DeviceIndex, m_Reserved) != 1)
                {
                    Log.Error(string.Format("Open CAN device {0} index {1} failed", m_DeviceType, m_DeviceIndex));
                    return;
                }
                // Timing0 and Timing1 are the two bytes of the chosen BaudRates entry; Filter is
                // the byte given to the constructor.
                VCI_INIT_CONFIG config = new VCI_INIT_CONFIG
                {
                    AccCode = 0,
                    AccMask = 0xFFFFFFFF,
                    Filter = m_Filter,
                    Timing0 = timing[0],
                    Timing1 = timing[1],
                    Mode = 0,
                };
                // StartCAN runs only if InitCAN returned 1, and either failure closes the device
                // that was just opened; a failed open has nothing to close.
                if (VCI_InitCAN(m_DeviceType, m_DeviceIndex, m_CANIndex, ref config) != 1
                    || VCI_StartCAN(m_DeviceType, m_DeviceIndex, m_CANIndex) != 1)
                {
                    Log.Error(string.Format("Init or start CAN {0} of device {1} failed", m_CANIndex, m_DeviceIndex));
                    VCI_CloseDevice(m_DeviceType, m_DeviceIndex);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception from the P/Invoke calls, such as one raised when ControlCAN.dll
                // cannot be loaded, is logged and no loop is started.
                Log.Error(string.Format("Open CAN device failed, Ex:{0}", ex.Message));
                return;
            }
            // The flag is set before the thread starts, so the loop's first check sees it as true.
            m_IsRunning = true;
            m_CommunicationThread = new Thread(BeginCommunication);
            // A background thread does not keep the process alive if Stop is never called.
            m_CommunicationThread.IsBackground = true;
            m_CommunicationThread.Start();
        }

        /// <summary>
        /// 停止收发并关闭CAN卡
        /// </summary>
        public void Stop()
        {
            if (!m_IsRunning)
            {
                return;
            }
            m_IsRunning = false;
            // Join gives the loop up to 1000 ms to leave its current pass before the device is
            // closed.
            m_CommunicationThread.Join(1000);
            VCI_CloseDevice(m_DeviceType, m_DeviceIndex);
        }

        /// <summary>
        /// 读取CAN卡接收缓存数，返回该调用是否成功
        /// </summary>
        public bool CheckState()
        {
            try
            {
                // Only uint.MaxValue counts as failure; any other count, including 0, means the
                // call worked.
                return VCI_GetReceiveNum(m_DeviceType, m_DeviceIndex, m_CANIndex) != uint.MaxValue;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Read CAN receive count failed, Ex:{0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// 发送一帧
        /// </summary>
        public void SendData(uint ID, byte[] data, byte sendType = 1, byte remoteFlag = 0, byte externFlag = 1)
        {
            // By default the frame is an extended data frame (RemoteFlag 0, ExternFlag 1); DataLen
            // is the length of data as given.
            Transmit(new VCI_CAN_OBJ { ID = ID, Data = data, DataLen = (byte)data.Length, SendType = sendType, RemoteFlag = remoteFlag, ExternFlag = externFlag });
        }

        private void Transmit(VCI_CAN_OBJ frame)
        {
            // The struct marshals exactly 8 data and 3 reserved bytes.
            byte[] data = new byte[8];
            // Shorter data is padded with zeros to 8 bytes, so 3 bytes become those 3 followed by
            // five zeros; longer data keeps only its first 8 bytes.
            Array.Copy(frame.Data, data, Math.Min(frame.Data.Length, data.Length));
            frame.Data = data;
            frame.Reserved = new byte[3];
            try
            {
                // Len 1 sends this single frame, so 1 is the only return that means it was
                // accepted.
                if (VCI_Transmit(m_DeviceType, m_DeviceIndex, m_CANIndex, ref frame, 1) != 1)
                {
                    Log.Error(string.Format("Send CAN frame {0:X} failed", frame.ID));
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Send CAN frame {0:X} failed, Ex:{1}", frame.ID, ex.Message));
            }
        }

        private void BeginCommunication()
        {
            // Size of one marshalled frame, used to step through the buffer; the buffer holds
            // RecvBufferCount frames and is freed in finally however the loop ends.
            int size = Marshal.SizeOf(typeof(VCI_CAN_OBJ));
            IntPtr buffer = Marshal.AllocHGlobal(size * RecvBufferCount);
            try
            {
                while (m_IsRunning)
                {
                    foreach (CANCommDataUnit unit in m_SysConfigSets.Values)
                    {
                        // Sections without send data are receive-only and are never polled.
                        if (unit.SendParamItem.Data != null && unit.SendParamItem.Data.Length > 0)
                        {
                            Transmit(m_ProtocolDataProc.GetReadData(unit.SendParamItem));
                        }
                    }

                    // Called with a wait time of 0 and room for at most RecvBufferCount frames; a
                    // result of uint.MaxValue skips decoding for this pass.
                    uint count = VCI_Receive(m_DeviceType, m_DeviceIndex, m_CANIndex, buffer, RecvBufferCount, 0);
                    for (int i = 0; count != uint.MaxValue && i < count; i++)
                    {
                        // Frame i starts i * size bytes into the buffer, so the third frame is at
                        // 2 * size.
                        VCI_CAN_OBJ frame = (VCI_CAN_OBJ)Marshal.PtrToStructure(buffer + i * size, typeof(VCI_CAN_OBJ));
                        // Passed by ref, so the event below reports the frame as UnCode leaves it.
                        m_ProtocolDataProc.UnCode(ref frame);
                        if (RecvEvent != null)
                        {
                            // The event gets the ID as a decimal string and only the first DataLen
                            // of the 8 marshalled data bytes.
                            RecvEvent(new RecvEventArgs { Name = frame.ID.ToString(), RecvData = frame.Data.Take(frame.DataLen).ToArray() });
                        }
                    }
                    // The sleep comes after sending and decoding, so one pass lasts longer than
                    // m_CommInterval.
                    Thread.Sleep(m_CommInterval);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a RecvEvent handler, ends the loop and
                // clears the running flag.
                Log.Error(string.Format("CAN communication failed, Ex:{0}", ex.Message));
                m_IsRunning = false;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
