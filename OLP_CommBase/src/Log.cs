/*
 * Static facade over the LogFileManage singleton. The properties forward settings to it, and each
 * level method passes text or bytes with a fixed LOGLEVEL. The manager names the caller from the
 * stack frame two levels above its own method. That frame is the code that called these methods,
 * so each of them must call the manager directly, with no extra wrapper in between.
 */
namespace OLP_CommBase
{
    public class Log
    {
        /// <summary>
        /// Entries whose level compares below this value are dropped by the level and text or byte
        /// paths. The manager starts at DEBUG.
        /// </summary>
        public static LOGLEVEL RecordLevel 
        { 
            get
            {
                return LogFileManage.GetInstance().RecordLevel;
            }
            set
            {
                LogFileManage.GetInstance().RecordLevel = value;
            }
        }

        /// <summary>
        /// 路径应为相对路径，防止构建目录过深
        /// </summary>
        public static string FileSaveDir
        {
            // The value is combined with the application base directory. Path.Combine returns an
            // absolute value unchanged.
            get
            {
                return LogFileManage.GetInstance().FileSaveDir;
            }
            set
            {
                LogFileManage.GetInstance().FileSaveDir = value;
            }
        }

        public static string FileNamePrefix
        {
            get
            {
                return LogFileManage.GetInstance().FileNamePrefix;
            }
            set
            {
                LogFileManage.GetInstance().FileNamePrefix = value;
            }
        }

        /// <summary>
        /// The byte overloads write the given bytes unchanged after a text header, with no encoding
        /// step.
        /// </summary>
        public static void Info(byte[] data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.INFO, data);
        }

        public static void Info(string data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.INFO, data);
        }

        public static void Debug(byte[] data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.DEBUG, data);
        }

        public static void Debug(string data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.DEBUG, data);
        }

        public static void Warning(byte[] data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.WARNING, data);
        }

        public static void Warning(string data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.WARNING, data);
        }

        public static void Error(byte[] data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.ERROR, data);
        }

        public static void Error(string data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.ERROR, data);
        }

        public static void Critical(byte[] data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.CRITICAL, data);
        }

        public static void Critical(string data)
        {
            LogFileManage.GetInstance().CreateLogFile(LOGLEVEL.CRITICAL, data);
        }

        /// <summary>
        /// Empty or null text is dropped here before the manager is reached.
        /// </summary>
        public static void SaveLog(string data, LOGLEVEL level = LOGLEVEL.INFO)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            LogFileManage.GetInstance().CreateLogFile(level, data);
        }

        /// <summary>
        /// The entry goes to the named file inside FileSaveDir, with no size rotation. Its level
        /// appears in the header but is not compared with RecordLevel.
        /// </summary>
        public static void SaveLog(string fileName, string data, LOGLEVEL level = LOGLEVEL.INFO)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            LogFileManage.GetInstance().CreateLogFile(level, data, fileName);
        }

        /// <summary>
        /// Forwards to the manager, which stops its file writer.
        /// </summary>
        public static void Stop()
        {
            LogFileManage.GetInstance().Stop();
        }
    }
}
