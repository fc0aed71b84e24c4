/*
 * Builds serial read requests and decodes replies for configured data units, leaving the framing
 * and field decoding to script methods. GetReadData asks the SendMethods script for a frame and
 * appends a two-byte CRC seeded with the check random number. UnCode checks a reply's function
 * code, byte count and CRC, then runs each enabled DecodeMethods script and stores the results in
 * the shared data set. InitDataSet must be called before either method, because both read
 * m_DataSet. SpecialHandle and ReSetParams turn units on and off through SendParamItem.Enable to
 * drive the device address search.
 */
using System;
using System.Collections.Generic;
using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Config;

namespace SOLRAVO
{
    /// <summary>
    /// 串口通讯协议数据处理类
    /// </summary>
    public class SerialProtocolDataProc
    {
        #region 属性
        /// <summary>
        /// Seeds every CRC and replaces the start address in reg_CheckNum requests; the value is
        /// fixed for the life of the instance.
        /// </summary>
        private ushort m_CheckRandomNum { get; set; }

        private CSScriptHelper m_CSScriptHelper { get; set; }

        private int m_CRCMode { get; set; }

        private Dictionary<string, Dictionary<string, object>> m_DataSet { get; set; }
        #endregion

        #region 构造
        /// <summary>
        /// 串口通讯协议构造
        /// </summary>
        /// <param name="checkRandomNum">检验随机数</param>
        /// <param name="crcMode">CRC验证方式</param>
        /// <param name="helper">脚本接口</param>
        public SerialProtocolDataProc(ushort checkRandomNum, int crcMode, CSScriptHelper helper)
        {
            m_CheckRandomNum = checkRandomNum;
            m_CSScriptHelper = helper;
            m_CRCMode = crcMode;
        }
        #endregion

        #region 初始化相关  
        /// <summary>
        /// The dictionary is kept by reference, so decoded values land in the caller's own set.
        /// </summary>
        public void InitDataSet(Dictionary<string, Dictionary<string, object>> dataSet)
        {
            m_DataSet = dataSet;
        }

        #endregion

        #region 公共方法
        /// <summary>
        /// 获取数据发送指令
        /// </summary>
        /// <param name="dataUnit"></param>
        public byte[] GetReadData(SerialCommDataUnit dataUnit)
        {
            #region 检验相关
            // A null unit or a null script helper yields null instead of a frame.
            if (dataUnit == null || m_CSScriptHelper == null)
            {
                Log.Error("执行发送脚本，数据单元或脚本类为空");
                return null;
            }
            byte deviceID;
            // Once the data set holds a DeviceID that parses as a byte, it overwrites the DeviceID
            // of every unit sent, including the 0 that ReSetParams stores.
            if (m_DataSet.ContainsKey("reg_CheckNum") && m_DataSet["reg_CheckNum"].ContainsKey("DeviceID")
                && m_DataSet["reg_CheckNum"]["DeviceID"] != null && byte.TryParse(m_DataSet["reg_CheckNum"]["DeviceID"].ToString(), out deviceID))
            {
                dataUnit.SendParamItem.DeviceID = deviceID; 
            }
            #endregion

            byte[] sendData = null;
            // The reg_CheckNum request carries the random number where other sections carry
            // StartAddr.
            if (dataUnit.SendParamItem.SectionName == "reg_CheckNum")
            {
                sendData = m_CSScriptHelper.Execute("SendMethods", "GetReadData",
                     dataUnit.SendParamItem.DeviceID, dataUnit.SendParamItem.FuncCode,
                     m_CheckRandomNum, dataUnit.SendParamItem.DataLen,
                     dataUnit.SendParamItem.BigEnd, dataUnit.SendParamItem.AddCRC) as byte[];
            }
            else
            {
                sendData = m_CSScriptHelper.Execute("SendMethods", "GetReadData",
                     dataUnit.SendParamItem.DeviceID, dataUnit.SendParamItem.FuncCode,
                      dataUnit.SendParamItem.StartAddr, dataUnit.SendParamItem.DataLen,
                      dataUnit.SendParamItem.BigEnd, dataUnit.SendParamItem.AddCRC) as byte[];
            }
            // A null AddCRC means no CRC is appended.
            if (dataUnit.SendParamItem.AddCRC != null && dataUnit.SendParamItem.AddCRC == true)
            {
                // The frame is copied into a buffer two bytes longer; the CRC covers only the
                // original bytes and is stored low byte first, e.g. 0x1234 appends 0x34 and then
                // 0x12.
                byte[] newData = new byte[sendData.Length + 2];
                sendData.CopyTo(newData, 0);
                ushort crcData;
                CRCHelper.GetCRCSum(m_CRCMode, newData, sendData.Length, m_CheckRandomNum, out crcData);
                newData[sendData.Length + 1] = Convert.ToByte((crcData & 0xFF00) >> 8);
                newData[sendData.Length] = Convert.ToByte(crcData & 0x00FF);
                return newData;
            }
            return sendData;
        }

        /// <summary>
        /// 通过配置数据解析接收到的数据
        /// </summary>
        /// <param name="recvData">接收的数据</param>
        /// <param name="dataUnit">配置数据单元</param>
        public void UnCode(byte[] recvData, SerialCommDataUnit dataUnit)
        {
            #region 检验相关
            if (dataUnit == null || m_CSScriptHelper == null)
            {
                Log.Error("执行解析脚本，配置数据或脚本类为空");
                return;
            }
            // At least three bytes are needed because the function code and byte count are read at
            // indexes 1 and 2.
            if (recvData == null || recvData.Length < 3)
            {
                Log.Error("执行解析脚本，接收数据数组长度错误");
                return;
            }
            // The reply must echo the function code and report at least two bytes per register,
            // e.g. a byte count of 8 or more for DataLen 4.
            if (recvData[1] != dataUnit.SendParamItem.FuncCode
                    || recvData[2] < dataUnit.SendParamItem.DataLen * 2)
            {
                Log.Error("执行解析脚本，数据校验未通过");
                return;
            }
            if (dataUnit.SendParamItem.AddCRC != null && dataUnit.SendParamItem.AddCRC == true)
            {
                // The CRC is checked only when the frame is long enough for header, payload and
                // CRC (the reply's byte count + 5 bytes); a shorter frame skips the check and is
                // still decoded.
                if (dataUnit.SendParamItem.AddCRC == true && recvData.Length >= (recvData[2] + 5))
                { 
                    // With byte count n, the CRC covers the first n+3 bytes and is read low byte
                    // first from indexes n+3 and n+4; e.g. n=8 gives a 13-byte frame with the CRC
                    // in bytes 11 and 12.
                    int dataLen = recvData[2];
                    ushort crcData = 0;
                    byte[] newData = new byte[dataLen + 5];
                    Array.Copy(recvData, newData, newData.Length);
                    CRCHelper.GetCRCSum(m_CRCMode, newData, dataLen + 3, m_CheckRandomNum, out crcData);
                    if (crcData != newData[dataLen + 4] * 0x100 + newData[dataLen + 3])
                    {
                        Log.Error("执行解析脚本，数据校验CRC未通过");
                        return;
                    }
                }
            }
            #endregion

            // Each enabled item runs its named DecodeMethods script with OffSetAddr, DataLen,
            // OffSet, Ratio and BigEnd; a result only replaces an existing key, and the data set
            // is never extended.
            foreach (var item in dataUnit.RecvParamItems)
            {
                if (item.Enable == true)
                {
                    object objValue = m_CSScriptHelper.Execute("DecodeMethods", item.MethodName,
                                        recvData, item.OffSetAddr, item.DataLen, item.OffSet, item.Ratio, item.BigEnd);

                    if (m_DataSet.ContainsKey(dataUnit.SendParamItem.SectionName) && m_DataSet[dataUnit.SendParamItem.SectionName].ContainsKey(item.PropName))
                    {
                        m_DataSet[dataUnit.SendParamItem.SectionName][item.PropName] = objValue;
                    }
                    else
                    {
                        Log.Error(string.Format("执行脚本解析，设置属性：{0}={1}失败", item.PropName, objValue == null ? string.Empty : objValue.ToString()));
                    }
                    Log.Info(string.Format("执行脚本解析结果，属性：{0}={1}", item.PropName, objValue == null ? string.Empty : objValue.ToString()));
                }
            }
            // SpecialHandle runs after all items are stored, because it reads the decoded
            // CommState and DeviceID.
            SpecialHandle(dataUnit);
        }

        /// <summary>
        /// Sends a frame to the first unit whose StartAddr appears as a 32-bit value at that unit's
        /// RegStartAddr position.
        /// </summary>
        public void UnCode(byte[] recvData, Dictionary<string, SerialCommDataUnit> sysConfig)
        {
            #region 检验相关
            if (recvData == null || recvData.Length == 0)
            {
                Log.Error("执行解析脚本，接收数据数组为空");
                return;
            }
            if (sysConfig == null )
            {
                Log.Error("执行解析脚本，配置数据类为空");
                return;
            }
            #endregion 

            foreach (var item in sysConfig.Keys)
            {
                if (sysConfig[item] != null && sysConfig[item].SendParamItem != null)
                { 
                    if (sysConfig[item].SendParamItem.RegStartAddr != null)
                    {
                        ushort addr = sysConfig[item].SendParamItem.RegStartAddr.Value;
                        // Four bytes from addr must exist; units without RegStartAddr, or frames
                        // too short, are skipped.
                        if (recvData.Length >= addr + 4)
                        {
                            int data = 0;
                            if (sysConfig[item].SendParamItem.BigEnd != null && sysConfig[item].SendParamItem.BigEnd == true)
                            {
                                // With BigEnd the two 16-bit words are swapped: bytes 00 10 00 00
                                // at addr give 0x10, while the other order gives 0x00100000.
                                data = recvData[addr + 2] << 24 |
                                        recvData[addr + 3] << 16 |
                                        recvData[addr + 0] << 8 |
                                        recvData[addr + 1];
                            }
                            else
                            {
                                data = recvData[addr + 0] << 24 |
                                        recvData[addr + 1] << 16 |
                                        recvData[addr + 2] << 8 |
                                        recvData[addr + 3];
                            }
                            // Only the first matching unit is decoded; the break stops the search.
                            if (data == sysConfig[item].SendParamItem.StartAddr)
                            {
                                UnCode(recvData, sysConfig[item]);
                                break;
                            }  
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the address search: reg_CheckNum is re-enabled and its DeviceID set to 0, which
        /// GetReadData then writes into every request until a new ID is decoded.
        /// </summary>
        public void ReSetParams(Dictionary<string, SerialCommDataUnit> sysConfig)
        {
            if (m_DataSet.ContainsKey("reg_CheckNum") && m_DataSet["reg_CheckNum"].ContainsKey("DeviceID"))
            {
                sysConfig["reg_CheckNum"].SendParamItem.Enable = true;
                m_DataSet["reg_CheckNum"]["DeviceID"] = 0;
            }
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// Runs after each decode and disables units whose work is done, so BeginSendData skips
        /// them in later passes.
        /// </summary>
        private void SpecialHandle(SerialCommDataUnit dataUnit)
        {
            // 0段的数据全部接收完毕之后跳过0段之后的数据
            if (dataUnit.SendParamItem.SectionName == "reg_0_1" && dataUnit.SendParamItem.Enable == true
                    && m_DataSet.ContainsKey("reg_0_1") && m_DataSet["reg_0_1"].ContainsKey("CommState")
                    && m_DataSet["reg_0_1"]["CommState"] != null)
            {
                bool commState = false;
                // reg_0_1 stops being polled once its decoded CommState parses as true.
                if (bool.TryParse(m_DataSet["reg_0_1"]["CommState"].ToString().Trim(), out commState) && commState == true)
                {
                    dataUnit.SendParamItem.Enable = false;
                }
            }
            // 对已经接收到地址的通讯参数禁止再发送寻找地址的指令
            if (dataUnit.SendParamItem.SectionName == "reg_CheckNum" && dataUnit.SendParamItem.Enable == true
                && m_DataSet.ContainsKey("reg_CheckNum") && m_DataSet["reg_CheckNum"].ContainsKey("DeviceID")
                && m_DataSet["reg_CheckNum"]["DeviceID"] != null)
            {
                byte deviceID = 0;
                // Any DeviceID that parses as a byte, 0 included, disables reg_CheckNum once that
                // section has been decoded.
                if (byte.TryParse(m_DataSet["reg_CheckNum"]["DeviceID"].ToString().Trim(), out deviceID))
                {
                    dataUnit.SendParamItem.Enable = false;
                }
            }
        }
        #endregion
    }
}
