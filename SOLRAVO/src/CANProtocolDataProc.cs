/*
 * Builds CAN frames from send parameters and decodes received CAN frames into a shared table of
 * values. GetReadData copies the ID, payload, send type and frame flags into a VCI_CAN_OBJ. UnCode
 * finds the configured section whose send ID matches the frame. It then runs each enabled receive
 * item's decode script on the frame bytes and stores the result under that section and property
 * name. InitDataSet must be called before UnCode decodes any item, because UnCode uses the table
 * without checking it for null.
 */
using OLP_CommBase;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Data;
using SOLRAVO.Config;
using System;
using System.Collections.Generic;

namespace SOLRAVO
{
    public class CANProtocolDataProc
    {
        #region 属性
        private CSScriptHelper m_CSScriptHelper { get; set; }

        private Dictionary<string, CANCommDataUnit> m_SysConfigSets { get; set; }

        /// <summary>
        /// Maps section name to property name to decoded value. UnCode only overwrites entries that
        /// already exist and never adds keys.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> m_DataSet { get; set; }

        #endregion

        /// <summary>
        /// The configuration is held by reference, so changes made by the caller are seen on the
        /// next frame.
        /// </summary>
        public CANProtocolDataProc(Dictionary<string, CANCommDataUnit> sysConfig, CSScriptHelper helper)
        {
            m_SysConfigSets = sysConfig;
            m_CSScriptHelper = helper;
        }

        public void InitDataSet(Dictionary<string, Dictionary<string, object>> dataSet)
        {
            m_DataSet = dataSet;
        }

        #region 公共方法

        public VCI_CAN_OBJ GetReadData(CanSendParamSet sendParam)
        {
            VCI_CAN_OBJ frame = new VCI_CAN_OBJ();
            // The send ID is parsed as hexadecimal, as UnCode parses it.
            frame.ID = Convert.ToUInt32(sendParam.ID, 16);
            frame.Data = sendParam.Data;
            frame.SendType = sendParam.SendType;
            frame.RemoteFlag = sendParam.RemoteFrame;
            frame.ExternFlag = sendParam.ExtendFrame;
            // The length comes from the payload itself, so sendParam.Data must not be null.
            // Convert.ToByte throws for a payload longer than 255 bytes.
            frame.DataLen = Convert.ToByte(sendParam.Data.Length);
            return frame;
        }

        public void UnCode(ref VCI_CAN_OBJ recvData)
        {
            #region 检验相关
            if (recvData.Data == null || recvData.Data.Length == 0)
            {
                Log.Error("Execute the parsing script and receive an empty data array.");
                // An empty frame is rejected before any section is matched, so no table entry
                // changes.
                return;
            }
            if (m_SysConfigSets == null || m_SysConfigSets.Count == 0)
            {
                Log.Error("Execute the parsing script and configure the data class to be empty.");
                return;
            }
            #endregion

            foreach (var item in m_SysConfigSets.Keys)
            {
                // The section's send ID is parsed again for every frame. A send ID that is not
                // valid hexadecimal throws out of UnCode.
                CANCommDataUnit dataUnit = m_SysConfigSets[item];
                // The ID is compared by its hexadecimal parse; only the first matching section is
                // decoded.
                if (recvData.ID == Convert.ToUInt32(dataUnit.SendParamItem.ID, 16))
                {
                    foreach (var item1 in dataUnit.RecvParamItems)
                    {
                        // An item with only one function code set, or with none, is decoded
                        // without checking Data[0] or Data[1].
                        if (item1.Enable == true)
                        {
                            // With both function codes set, an item is decoded only when both bytes match.
                            if (item1.FuncCode1 != null && item1.FuncCode2 != null
                                && (recvData.Data[0] != item1.FuncCode1.Value || recvData.Data[1] != item1.FuncCode2.Value))
                            {
                                continue;
                            }
                            // The decode script receives the whole frame payload together with the
                            // item's offset address, length, offset, ratio and byte-order flag.
                            // Its result may be null, and the log lines below print null as an
                            // empty string.
                            object objValue = m_CSScriptHelper.Execute("DecodeMethods", item1.MethodName,
                                                        recvData.Data, item1.OffSetAddr, item1.DataLen, item1.OffSet, item1.Ratio, item1.BigEnd);
                            // The value is stored only if both the section and the property
                            // already exist in the table. Otherwise it is logged and dropped.
                            if (m_DataSet.ContainsKey(dataUnit.SendParamItem.SectionName) && m_DataSet[dataUnit.SendParamItem.SectionName].ContainsKey(item1.PropName))
                            {
                                m_DataSet[dataUnit.SendParamItem.SectionName][item1.PropName] = objValue;
                            }
                            else
                            {
                                Log.Error(string.Format("Perform script parsing, set properties: {0}={1} failed", item1.PropName, objValue == null ? string.Empty : objValue.ToString()));
                            }
                            // The result is logged even when storing it failed.
                            Log.Info(string.Format("Execute script parsing results, properties: {0}={1}", item1.PropName, objValue == null ? string.Empty : objValue.ToString()));
                        }
                    }
                    // After the first section with a matching ID, no other sections are examined.
                    break;
                }
            }
        }
        #endregion 
    }
}
