/*
 * Singleton that formats log entries and hands them as bytes to a background file writer. Each
 * entry gets a header with the time, the level's description, and the caller's file, method and
 * line, taken from a stack trace. Unnamed entries go to a rotating file under FileSaveDir. A new
 * timestamped file is chosen when none is set yet or the current one has reached 5 MiB. Named
 * entries go to their own file.
 */
using OLP_CommBase.Interface;
using OLP_CommBase.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace OLP_CommBase
{
    internal class LogFileManage
    {
        public LOGLEVEL RecordLevel { get; set; }

        public string FileSaveDir { get; set; }

        public string FileNamePrefix { get; set; }

        /// <summary>
        /// Current rotating target path. It is null until the first unnamed entry.
        /// </summary>
        private string m_FileSavePath { get; set; }

        /// <summary>
        /// Every write goes through this one writer, created in the constructor.
        /// </summary>
        private ICommWriteFile<byte[]> m_CommWriter { get; set; }

        public LogFileManage() 
        {
            RecordLevel = LOGLEVEL.DEBUG;
            FileSaveDir = "Log";
            FileNamePrefix = "log";
            m_FileSavePath = null;
            m_CommWriter = new WriteByteData2File();
        }

        private static LogFileManage m_Instance { get; set; }

        private static readonly object m_InstanceLock = new object();

        /// <summary>
        /// The lock makes concurrent first calls share one instance.
        /// </summary>
        public static LogFileManage GetInstance()
        {
            lock (m_InstanceLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new LogFileManage();
                }
            }

            return m_Instance;
        }

        public void CreateLogFile(LOGLEVEL logLevel, string data)
        {
            // Levels are compared by enum order. Skipped entries cost no stack trace.
            if (logLevel < RecordLevel)
            {
                return;
            }

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            // StackTrace(true) is needed for file names and line numbers. Frame 0 is this method,
            // frame 1 the Log wrapper and frame 2 its caller. Without debug symbols the file shows
            // empty and the line shows 0.
            StackTrace st = new StackTrace(true);
            StackFrame sf = st.GetFrame(2);
            // The header has the layout "[time] [level] [file] [method] [line] message", followed
            // by CRLF.
            string logContent = string.Format("[{0}] [{1}] [{2}] [{3}] [{4}] {5}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                BaseUtil.GetEnumDesc(logLevel),
                Path.GetFileName(sf.GetFileName()),
                sf.GetMethod().Name,
                sf.GetFileLineNumber(),
                data);

            // Encoding.Default depends on the runtime: the system ANSI code page on .NET
            // Framework, UTF-8 on .NET Core.
            WriteLogFile(Encoding.Default.GetBytes(logContent));
        }

        public void CreateLogFile(LOGLEVEL logLevel, byte[] data)
        {
            if (logLevel < RecordLevel)
            {
                return;
            }

            if (data == null || data.Length == 0)
            {
                return;
            }

            StackTrace st = new StackTrace(true);
            StackFrame sf = st.GetFrame(2);
            string logHead = string.Format("[{0}] [{1}] [{2}] [{3}] [{4}] ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                BaseUtil.GetEnumDesc(logLevel),
                Path.GetFileName(sf.GetFileName()),
                sf.GetMethod().Name,
                sf.GetFileLineNumber());
            byte[] headData = Encoding.Default.GetBytes(logHead);
            byte[] endData = Encoding.Default.GetBytes("\r\n");
            // The buffer holds the header, the raw data and CRLF in that order.
            byte[] logContent = new byte[headData.Length + data.Length + endData.Length];
            headData.CopyTo(logContent, 0);
            data.CopyTo(logContent, headData.Length);
            endData.CopyTo(logContent, headData.Length + data.Length);
            WriteLogFile(logContent);
        }

        public void CreateLogFile(LOGLEVEL logLevel, string data, string fileName)
        {
            // This overload has no RecordLevel check, so named files receive entries of every
            // level.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            StackTrace st = new StackTrace(true);
            StackFrame sf = st.GetFrame(2);
            string logContent = string.Format("[{0}] [{1}] [{2}] [{3}] [{4}] {5}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                BaseUtil.GetEnumDesc(logLevel),
                Path.GetFileName(sf.GetFileName()),
                sf.GetMethod().Name,
                sf.GetFileLineNumber(),
                data);

            WriteLogFile(fileName, Encoding.Default.GetBytes(logContent));
        }

        public void Stop()
        {
            m_CommWriter.Stop();
        }

        private void WriteLogFile(byte[] data)
        {
            // The size is read from disk, so entries still queued in the writer are not counted.
            // The file can grow somewhat past 5,242,880 bytes before a new one is chosen.
            if (string.IsNullOrEmpty(m_FileSavePath) || (File.Exists(m_FileSavePath) 
                && new FileInfo(m_FileSavePath).Length >= 5 * 1024 * 1024))
            {
                // A file name looks like "log_<date> <HH-mm-ss>.txt" with the default prefix.
                // Changes to FileSaveDir or FileNamePrefix take effect only at the next rotation.
                m_FileSavePath = GetFilePath(string.Format("{0}_{1}.txt", FileNamePrefix, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")));
            }

            // Start does nothing if the writer is already running, so calling it before every add
            // is enough to restart it after Stop (a first Start clears the queues).
            m_CommWriter.Start();
            m_CommWriter.AddDataToFile(m_FileSavePath, data);
        }

        private void WriteLogFile(string fileName, byte[] data)
        {
            if (string.IsNullOrEmpty(fileName) || data == null || data.Length == 0)
            {
                return;
            }

            m_CommWriter.Start();
            // The path is resolved again on each call, which also recreates the folder if it was
            // removed.
            m_CommWriter.AddDataToFile(GetFilePath(fileName), data);
        }

        private string GetFilePath(string fileName)
        {
            // The log folder is based on the application base directory, not the working
            // directory, and is created when missing.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileSaveDir);
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            return Path.Combine(filePath, fileName);
        }
    }
}
