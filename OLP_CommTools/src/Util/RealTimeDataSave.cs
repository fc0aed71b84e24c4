/*
 * Logs chosen live values from a serial-port controller's data set into a CSV file with
 * semicolon-separated cells, at a fixed interval. Both registration methods share one dictionary
 * keyed by column name, so a column can have a value source and a check. Start runs a background
 * thread that works out the folder and file name, writes a header row, and then adds a row each
 * interval while the controller's CheckState is true. All rows go through the injected writer,
 * which Start and Stop also start and stop. A column named FILENAME_PREFIX is never written as a
 * column; its Func supplies the file-name prefix.
 */
using OLP_CommBase;
using OLP_CommBase.Base;
using OLP_CommBase.Interface;
using OLP_CommBase.Util;
using OLP_CommTools.Comm;
using OLP_CommTools.Interface;
using DORDEVIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace OLP_CommTools.Util
{
    class RealTimeDataSave : IRealTimeDataSave
    {
        /// <summary>
        /// 处理DataSet中数据的对象
        /// </summary>
        private DALRALIX_SerialPort_Ctrl m_Comm_Data_Proc { get; set; }

        /// <summary>
        /// 标志位
        /// </summary>
        private bool m_IsRunning { get; set; }

        /// <summary>
        /// 保存数据线程
        /// </summary>
        private Thread m_SaveDataThread { get; set; }

        /// <summary>
        /// 保存数据的文件绝对路径
        /// </summary>
        public string m_SaveFilePath { get; set; }

        /// <summary>
        /// The row and header loops upper-case and trim a column name before comparing it with this
        /// key. The prefix lookup in StartDataSave uses the exact key.
        /// </summary>
        private const string FILENAME_PREFIX = "FILENAME_PREFIX";

        /// <summary>
        /// 需要保存的数据属性
        /// </summary>
        private Dictionary<string, RTDataItem> m_RTDataItemList { get; set; } = new Dictionary<string, RTDataItem>();

        /// <summary>
        /// 实时数据保存接口
        /// </summary>
        private ICommWriteFile<string> m_CommWriteFile { get; set; }

        /// <summary>
        /// 文件名称前缀
        /// </summary>
        private string m_FileNamePrefix { get; set; }

        /// <summary>
        /// This text goes before the timestamp in the file name. At save start it is replaced if
        /// the FILENAME_PREFIX column returns a non-empty string.
        /// </summary>
        public string FileNamePrefix
        {
            get { return m_FileNamePrefix; }
            set { m_FileNamePrefix = value; }
        }

        /// <summary>
        /// 文件夹名
        /// </summary>
        private string m_DirectoryName { get; set; }

        /// <summary>
        /// At save start this subfolder is appended to Directorypath unless the path already
        /// contains the text. If it is empty, files go straight into Directorypath.
        /// </summary>
        public string DirectoryName
        {
            get { return m_DirectoryName; }
            set { m_DirectoryName = value; }
        }


        /// <summary>
        /// If left empty, the save thread fills this in with the resolved folder, including
        /// DirectoryName. Reading Directorypath after Start therefore returns that resolved folder.
        /// </summary>
        private string m_Directorypath { get; set; }
        /// <summary>
        /// 文件存储的文件夹名字
        /// </summary>
        public string Directorypath
        {
            get { return m_Directorypath; }
            set { m_Directorypath = value; }
        }


        /// <summary>
        /// This delay in milliseconds is used between rows, between CheckState polls and between
        /// prefix retries. Both constructors set it to 1000.
        /// </summary>
        private int m_Interval { get; set; }
        /// <summary>
        /// 数据保存的时间间隔（毫秒）
        /// </summary>
        public int Interval
        {
            get { return m_Interval; }
            set { m_Interval = value; }
        }

        /// <summary>
        /// 构造函数 传输数据保存事件间隔为1秒
        /// </summary>
        /// <param name="commDataProc">数据处理对象</param>
        /// <param name="commWriter">数据写入对象</param>
        public RealTimeDataSave(DALRALIX_SerialPort_Ctrl commDataProc, ICommWriteFile<string> commWriter)
        {
            // No prefix is set here, so unless FileNamePrefix or a FILENAME_PREFIX column provides
            // one, the file name starts with a space. The writer is started only in Start.
            m_Comm_Data_Proc = commDataProc;
            m_CommWriteFile = commWriter;
            m_DirectoryName = "OLP-FES-DATA-LOGS";
            m_IsRunning = false;
            m_Interval = 1000;
        }

        /// <summary>
        /// 构造函数 传输数据保存事件间隔为1秒
        /// </summary>
        /// <param name="commDataProc">数据处理对象</param>
        /// <param name="commWriter">数据写入对象</param>
        /// <param name="fileNamePrefix">文件名称前缀</param>
        /// <param name="dirName">保存数据的文件夹名称</param>
        public RealTimeDataSave(DALRALIX_SerialPort_Ctrl commDataProc, ICommWriteFile<string> commWriter, string fileNamePrefix, string dirName = "OLP-FES-DATA-LOGS")
        {
            m_Comm_Data_Proc = commDataProc;
            m_CommWriteFile = commWriter;
            m_FileNamePrefix = fileNamePrefix;
            m_DirectoryName = dirName;
            m_IsRunning = false;
            m_Interval = 1000;
        }

        /// <summary>
        /// Adds a column's value source, or replaces it if the column exists. An existing entry
        /// keeps its check fields, so this method and AddDataItemCheckFunc can be called in either
        /// order for the same column.
        /// </summary>
        public void AddDataItemProc(string colName, string regKey = "", string key = "", Func<object, string> func = null)
        {
            if (m_RTDataItemList == null)
            {
                m_RTDataItemList = new Dictionary<string, RTDataItem>();
            }
            if (m_RTDataItemList.ContainsKey(colName))
            {
                m_RTDataItemList[colName].RegKey = regKey;
                m_RTDataItemList[colName].Key = key;
                m_RTDataItemList[colName].Func = func;
            }
            else
            {
                m_RTDataItemList.Add(colName, new RTDataItem
                {
                    RegKey = regKey,
                    Key = key,
                    Func = func
                });
            }
        }

        /// <summary>
        /// Adds a column's check, or replaces it if the column exists. For each row the check gets
        /// the value at CheckRegKey/CheckKey, and false leaves that cell empty. An entry created
        /// here has no value source, so even if the check passes the cell stays empty until
        /// AddDataItemProc is called for the column.
        /// </summary>
        public void AddDataItemCheckFunc(string colName, string regKey = "", string key = "", Func<object, bool> func = null)
        {
            if (m_RTDataItemList == null)
            {
                m_RTDataItemList = new Dictionary<string, RTDataItem>();
            }
            if (m_RTDataItemList.ContainsKey(colName))
            {
                m_RTDataItemList[colName].CheckRegKey = regKey;
                m_RTDataItemList[colName].CheckKey = key;
                m_RTDataItemList[colName].CheckFunc = func;
            }
            else
            {
                m_RTDataItemList.Add(colName, new RTDataItem
                {
                    CheckRegKey = regKey,
                    CheckKey = key,
                    CheckFunc = func
                });
            }
        }

        /// <summary>
        /// 开始保存数据
        /// </summary>
        public void Start()
        {
            // A Start while already running is ignored, so one save thread exists per run.
            if (m_IsRunning)
            {
                return;
            }
            m_IsRunning = true;
            // The thread is a background thread, so it does not keep the process alive at exit.
            m_SaveDataThread = new Thread(StartDataSave);
            m_SaveDataThread.IsBackground = true;
            m_SaveDataThread.Start();
            m_CommWriteFile.Start();
        }

        /// <summary>
        /// 停止保存数据
        /// </summary>
        public void Stop()
        {
            // The writer is kept, so Start after Stop starts it again. The save thread is waited
            // for, so it adds no row once the writer stops and a following Start runs alone.
            m_IsRunning = false;
            if (m_SaveDataThread != null)
            {
                m_SaveDataThread.Join();
            }
            m_CommWriteFile.Stop();
        }

        /// <summary>
        /// 启动数据保存
        /// </summary>
        private void StartDataSave()
        {
            // Settings are read only after this one-second wait, so properties set right after
            // Start still take effect. A Stop during the wait ends the thread before any folder or
            // file is made.
            Thread.Sleep(1000);
            if (!m_IsRunning)
            {
                return;
            }
            // The default folder is the parent of the application base directory. A trailing
            // separator is removed first so that the second cut drops the last folder name: for
            // example, C:\app\bin\ becomes C:\app\bin and then C:\app.
            if (string.IsNullOrEmpty(m_Directorypath))
            {
                m_Directorypath = AppDomain.CurrentDomain.BaseDirectory;
                if (m_Directorypath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    m_Directorypath = m_Directorypath.Substring(0, m_Directorypath.LastIndexOf(Path.DirectorySeparatorChar));
                }
                m_Directorypath = m_Directorypath.Substring(0, m_Directorypath.LastIndexOf(Path.DirectorySeparatorChar)); //上级目录
            }
            // Contains is a substring test, so a path that already includes the name anywhere is
            // not extended again. This includes a path resolved by an earlier Start.
            if (!string.IsNullOrEmpty(DirectoryName) && !m_Directorypath.Contains(DirectoryName))
            {
                m_Directorypath = Path.Combine(m_Directorypath, DirectoryName);
            }
            BaseUtil.CreateDirectory(m_Directorypath);
            // The prefix function is called with null: once, then up to ten retries, each followed
            // by one interval. If every call returns empty, the current prefix is kept. A Stop
            // during the retries ends the thread without creating a file.
            if (m_RTDataItemList.ContainsKey(FILENAME_PREFIX))
            {
                if (m_RTDataItemList[FILENAME_PREFIX].Func != null)
                {
                    //获取文件名前缀
                    string _fileNamePrefix = m_RTDataItemList[FILENAME_PREFIX].Func.Invoke(null);
                    int count = 0;
                    while (string.IsNullOrEmpty(_fileNamePrefix))
                    {
                        if (!m_IsRunning)
                        {
                            return;
                        }
                        _fileNamePrefix = m_RTDataItemList[FILENAME_PREFIX].Func.Invoke(null);
                        Thread.Sleep(m_Interval);
                        count++;
                        if (count >= 10)
                        {
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(_fileNamePrefix))
                    {
                        m_FileNamePrefix = _fileNamePrefix;
                    }
                }
            }
            // The name is the prefix, a space and the start time in the form yyyy-MM-dd HH-mm-ss,
            // with a .csv extension. The time uses hyphens because colons are not allowed in
            // Windows file names.
            m_SaveFilePath = Path.Combine(m_Directorypath, $"{m_FileNamePrefix} {DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")}.csv");
            // If the full path is longer than 248 characters, the thread logs it and ends without
            // writing. m_IsRunning stays true, so a later Start does nothing until Stop is called.
            if (m_SaveFilePath.Length > 248)
            {
                Log.Critical($"Unable to create file, please check the length of file storage folder. Ex:filePath-->{m_SaveFilePath}");
                return;
            }
            // The header is queued before any row, using the same key order and skip rule as the
            // rows, so the names line up with the cells.
            CreateFileTitle(m_SaveFilePath);
            StringBuilder sb = new StringBuilder();
            while (m_IsRunning)
            {
                // If the controller state check fails, no row is written for that interval, so the
                // file has no row for that time.
                if (!m_Comm_Data_Proc.CheckState())
                {
                    Thread.Sleep(m_Interval);
                    continue;
                }
                sb.Clear();
                // Every cell, including the last, ends with ';'. A null item or a failed check
                // gives an empty cell. With no Func, the stored value is converted by
                // BaseDataConvert; if RegKey or Key is empty, the cell is empty. With a Func, it
                // gets null when RegKey or Key is empty and the stored value otherwise. A missing
                // value arrives as null.
                foreach (var colName in m_RTDataItemList.Keys)
                {
                    if (colName.ToUpper().Trim() == FILENAME_PREFIX)
                    {
                        continue;
                    }
                    var item = m_RTDataItemList[colName];
                    if (item == null)
                    {
                        sb.Append(";");
                    }
                    else if (item.CheckFunc != null && !item.CheckFunc.Invoke(GetData(item.CheckRegKey, item.CheckKey)))
                    {
                        sb.Append(";");
                        continue;
                    }
                    else if (item.Func == null)
                    {
                        if (string.IsNullOrEmpty(item.RegKey) || string.IsNullOrEmpty(item.Key))
                        {
                            sb.Append(";");
                            continue;
                        }
                        sb.Append(BaseDataConvert.ConvertData2String(GetData(item.RegKey, item.Key), 1f, null, null, null)).Append(";");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(item.RegKey) || string.IsNullOrEmpty(item.Key))
                        {
                            sb.Append(item.Func.Invoke(null)).Append(";");
                            continue;
                        }
                        sb.Append(item.Func.Invoke(GetData(item.RegKey, item.Key))).Append(";");
                    }

                }
                // The row is handed to the writer, tagged with this run's file path. The writer,
                // not this thread, does the actual file output.
                m_CommWriteFile.AddDataToFile(m_SaveFilePath, sb.ToString());
                Thread.Sleep(m_Interval);
            }
            if (m_SaveDataThread != null)
            {
                m_SaveDataThread.Abort();
            }
        }

        /// <summary>
        /// 创建文件头
        /// </summary>
        /// <param name="filePath">需要创建的文件</param>
        private void CreateFileTitle(string filePath)
        {
            StringBuilder title = new StringBuilder();
            // If no columns are registered, no header is queued, and rows start at the top of the
            // file.
            if (m_RTDataItemList == null || m_RTDataItemList.Count == 0)
            {
                return;
            }
            foreach (var key in m_RTDataItemList.Keys)
            {
                if (key.ToUpper().Trim() == FILENAME_PREFIX)
                {
                    continue;
                }
                // Each column name is followed by ';', the same as the data cells, so the header
                // and rows have the same number of separators.
                title.Append(key).Append(";");
            }
            m_CommWriteFile.AddDataToFile(filePath, title.ToString());
        }

        /// <summary>
        /// 获取对应址值的数据
        /// </summary>
        /// <param name="regKey">寄存器地址</param>
        /// <param name="key">实时数据地址</param>
        /// <returns>返回的数据</returns>
        private object GetData(string regKey, string key)
        {
            // This is a two-level lookup, first by register key and then by value key. Any missing
            // controller, data set or key returns null instead of throwing, so a wrong address
            // affects only that column's cell.
            if (m_Comm_Data_Proc == null || m_Comm_Data_Proc._DataSet == null || m_Comm_Data_Proc._DataSet.Count == 0)
            {
                return null;
            }
            if (!m_Comm_Data_Proc._DataSet.ContainsKey(regKey) || !m_Comm_Data_Proc._DataSet[regKey].ContainsKey(key))
            {
                return null;
            }
            return m_Comm_Data_Proc._DataSet[regKey][key];
        }
    }
}
