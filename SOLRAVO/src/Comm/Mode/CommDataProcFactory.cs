/*
 * Creates the serial-port communication handler for a given communication mode. Both possible
 * classes receive the same shared data table, section configuration, script helper, port, poll
 * interval, retry count and CRC mode.
 */
using OLP_CommBase.Util;
using SOLRAVO.Config;
using SOLRAVO.Interface;
using System.Collections.Generic;
using System.IO.Ports;

namespace SOLRAVO.Comm.Mode
{
    /// <summary>
    /// 串口通讯数据处理工厂方法
    /// </summary>
    public class CommDataProcFactory
    {
        /// <summary>
        /// 创建串行通讯数据处理类
        /// </summary> 
        public static ICommDataProc CreateCommDataProc(int commMode, Dictionary<string, Dictionary<string, object>> dataSet,
              Dictionary<string, SerialCommDataUnit> sysConfigSets, CSScriptHelper scriptHelper, SerialPort serialPort,
              int commInterval, int retryCount, int crcMode)
        {
            // Mode 1001 selects asynchronous processing; any other value selects the synchronous
            // poller.
            switch (commMode)
            {
                case 1001:
                    return new AsyncDataUnitProc(dataSet, sysConfigSets, scriptHelper, serialPort, commInterval, retryCount, crcMode);
                default:
                    // Any mode other than 1001, including 0 and negative values, gets the
                    // synchronous class, so this method never returns null.
                    return new SyncDataUnitProc(dataSet, sysConfigSets, scriptHelper, serialPort, commInterval, retryCount, crcMode);
            }
        }    
    } 
}
