/*
 * Picks the concrete real-time saver, file writer and upgrade runner for callers that hold only a
 * serial port control and two enum choices. GetRTDataSaveInstance builds a RealTimeDataSave around
 * the port and a writer from GetRTDataWriterInstance, so both follow one file format choice.
 * GetSysUpgradeInstance wraps a port in a CommSysUpgrade. Each call creates new instances.
 */
using DORDEVIO;
using OLP_CommBase.Interface;

using OLP_CommTools.Util;
using OLP_CommTools.Interface;
using OLP_CommTools.Comm;

namespace OLP_CommTools.Factory
{
    /// <summary>
    /// 实施数据实例获取工厂
    /// </summary>
    public class CommFactory
    {
        /// <summary>
        /// 获取实时数据实施保存实例
        /// </summary>
        /// <param name="commDataProc">实时数据获取方式</param>
        /// <param name="type">实时数据类型</param>
        /// <param name="fileType">实时数据保存格式</param>
        /// <returns>获取实时数据实施保存实例在工厂获取成功</returns>
        /// <remark>获取实时数据实施保存实例失败时，返回值为null.</remark>
        public static IRealTimeDataSave GetRTDataSaveInstance(DALRALIX_SerialPort_Ctrl commDataProc,
            RealTimeDataType type = RealTimeDataType.COMM_LOWVOL, 
            RealTimeFileType fileType = RealTimeFileType.CSV)
        {
            switch (type)
            {
                // Both voltage kinds share one saver type. Any other data type gets null, so
                // callers must check the result.
                case RealTimeDataType.COMM_LOWVOL:
                case RealTimeDataType.COMM_HEIGHTVOL:
                    return new RealTimeDataSave(commDataProc, 
                         GetRTDataWriterInstance(fileType)); 
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// 获取实时数据实施保存类型实例
        /// </summary>
        /// <param name="fileType">实时数据保存类型</param>
        /// <returns>获取实时数据实施保存类型实例在工厂获取成功</returns>
        /// <remark>获取实时数据实施保存类型实例失败时，返回值为null.</remark>
        public static ICommWriteFile<string> GetRTDataWriterInstance(RealTimeFileType fileType = RealTimeFileType.CSV)
        {
            switch (fileType)
            {
                case RealTimeFileType.CSV:
                    return new OLP_CommBase.Util.WriteStringData2File();
                case RealTimeFileType.XLS:
                    return new WriteData2Excel();
                case RealTimeFileType.CSVANDXLS:
                    return new WriteData2CSVAndExcel();
                // An unmatched format falls through to the same plain string writer that CSV gets.
                default:
                    break;
            }

            return new OLP_CommBase.Util.WriteStringData2File();
        }

        /// <summary>
        /// 获取升级程序实例
        /// </summary>
        /// <param name="commDataProc">升级程序端口</param>
        /// <returns>获取升级程序实施保存实例在工厂获取成功</returns>
        /// <remark>获取升级程序实施保存实例失败时，返回值为null.</remark>
        public static ICommSysUpgrade GetSysUpgradeInstance(DALRALIX_SerialPort_Ctrl commDataProc)
        {
            // Each new runner attaches its own handler to the port's receive event in its
            // constructor.
            return new CommSysUpgrade(commDataProc);
        }
    }
}
