/*
 * Defines how live data is logged to a file at a fixed interval. Callers register named columns
 * and optional checks, set the interval and the folder and file naming, then call Start to begin
 * logging and Stop to end it.
 */
using System;

namespace OLP_CommTools.Interface
{
    public interface IRealTimeDataSave
    {
        /// <summary>
        ///  保存数据的时间间隔
        /// </summary>
        int Interval { get; set; }

        string FileNamePrefix { get; set; }

        string DirectoryName { get; set; }

        /// <summary>
        /// 文件存储的文件夹名字
        /// </summary>
        string Directorypath { get; set; }

        void AddDataItemProc(string colName, string regKey = "", string key = "", Func<object, string> func = null);

        void AddDataItemCheckFunc(string colName, string regKey = "", string key = "", Func<object, bool> func = null);

        /// <summary>
        /// 开始保存数据
        /// </summary>
        void Start();

        /// <summary>
        /// 停止保存数据
        /// </summary>
        void Stop();
    }
}
