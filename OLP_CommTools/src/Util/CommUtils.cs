/*
 * Collects helpers for running console commands, for writing tab-separated table text into .xls
 * files, and for running a script through a helper loaded by reflection. AppendExcelFileData
 * parses a semicolon-separated file into a DataTable and passes it to the first ExportExcelFile.
 * The writer classes call the second ExportExcelFile, which keeps one StreamWriter open per file
 * across calls through its ref parameter. Both export methods log exceptions and return false
 * rather than throwing.
 */
using System;
using System.Text;

using OLP_CommBase;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Reflection;

namespace OLP_CommTools.Util
{
    public class CommUtils
    {
        /// <summary>
        /// 通过CMD调用执行控制台应用程序
        /// </summary>
        /// <param name="args">命令参数</param>
        /// <param name="outContext">控制台输出</param>
        public static void ExecCmd(string[] args, out string outContext)
        {
            // Null or empty args start no process, and a message is returned in place of output.
            if (args == null || args.Length < 1)
            {
                outContext = "Parameter is empty.";
                return;
            }

            // cmd.exe gets the arguments as lines on its standard input, so each one runs as a
            // separate command in one shell session.
            using (Process command = new Process())
            {
                command.StartInfo.FileName = "cmd.exe";
                command.StartInfo.CreateNoWindow = true;
                command.StartInfo.RedirectStandardError = true;
                command.StartInfo.RedirectStandardInput = true;
                command.StartInfo.RedirectStandardOutput = true;
                command.StartInfo.UseShellExecute = false;
                command.Start();
                // Stderr is drained in the background and dropped, so a command that writes a
                // lot there cannot block on a full pipe.
                command.BeginErrorReadLine();

                foreach (var arg in args)
                {
                    command.StandardInput.WriteLine(arg);
                }
  
                // The closing exit ends the shell, so ReadToEnd below can reach the end of the
                // stream.
                command.StandardInput.WriteLine("exit");
                command.StandardInput.AutoFlush = true;

                // Only stdout is returned.
                outContext = command.StandardOutput.ReadToEnd();
                // Output is read to its end before waiting for exit, so the shell cannot stall on
                // a full output pipe while this thread waits.
                command.WaitForExit();
                command.Close();
            }
        }

        /// <summary>
        /// 获取C#代码执行实例
        /// </summary>
        /// <param name="exeName">执行的程序名称</param>
        /// <param name="parameters">传入的请求参数</param>
        /// <param name="msg">执行结果</param>
        /// <returns>返回执行结果</returns>
        public bool GetScriptInstance(string exeName, string parameters, out string msg)
        {
            // The dll and the script are looked up in the application folder, whatever the current
            // working directory.
            var dllFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OLP_CommBase.dll");
            // A missing dll gives false with a message. Later reflection failures are not caught
            // here and reach the caller.
            if (!File.Exists(dllFile))
            {
                msg = "OLP_CommBase.dll not found.";
                return false;
            }

            var assembly = Assembly.LoadFrom(dllFile);

            var type = assembly.GetType("OLP_CommBase.Util.CSScriptHelper");

            if (type == null)
            {
                msg = "Get a method type error.";
                return false;
            }

            var constructor = type.GetConstructor(new Type[] { typeof(string) });

            // The helper is built with the path of Config/ExtendMethods.cs under the application
            // folder.
            var helper = constructor.Invoke(new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ExtendMethods.cs") });

            var execute = type.GetMethod("Execute", new Type[] { typeof(string), typeof(string), typeof(object[]) });

            // Execute's return value is dropped, so true and "OK" only mean that the call returned
            // without throwing.
            execute.Invoke(helper, new object[] { "ExecMethods", "ExecApp", new object[] { exeName, parameters } });

            msg = "OK";
            return true;
        }
        /// <summary>
        /// 添加CSV数据到EXCEL文件
        /// </summary>
        /// <param name="sourceFileName">源数据</param>
        /// <param name="newFileName">待保存的文件</param>
        /// <returns>保存成功返回true；反之亦然</returns>
        public static bool AppendExcelFileData(string sourceFileName, string newFileName)
        {
            // A missing source file gives false, and nothing is written.
            if (!File.Exists(sourceFileName))
            {
                return false;
            }

            var dataTable = new DataTable(Path.GetFileNameWithoutExtension(sourceFileName)); 
            using (var streamReader = new StreamReader(sourceFileName, Encoding.Default))
            {
                // The first line is the header, and the trailing field after the last ';' is
                // dropped. An empty file gives no columns.
                var values = (streamReader.ReadLine() ?? string.Empty).Split(';');
                // Fields are split on ';' and the last one is dropped. A header "a;b;c;" gives
                // columns a, b and c, while "a;b;c" gives only a and b.
                for (var i = 0; i < values.Length - 1; i++)
                {
                    dataTable.Columns.Add(values[i]);
                }

                while (!streamReader.EndOfStream)
                {
                    values = streamReader.ReadLine().Split(';');
                    var temp = dataTable.NewRow();

                    // Fields past the column count are cut off. A short line leaves its remaining
                    // cells empty, and they are written as empty text on export.
                    for (var i = 0; i < values.Length - 1; i++)
                    {
                        if (i >= dataTable.Columns.Count)
                            break;
                        temp[i] = values[i];
                    }
                    dataTable.Rows.Add(temp);
                }
            }

            // The rows read from sourceFileName go to newFileName with an .xls extension.
            return ExportExcelFile(dataTable, Path.ChangeExtension(newFileName, "xls"), true);
        }

        /// <summary>
        /// 将datatable中数据导入到EXcel
        /// </summary>
        /// <param name="dataTable">原始表格数据</param>
        /// <param name="filePath">Excel保存路径</param>
        /// <param name="isAppend">是否追加</param>
        /// <returns>保存成功返回true；反之亦然</returns>
        public static bool ExportExcelFile(DataTable dataTable, string filePath, bool isAppend = false)
        {
            try
            {
                // A header row is written unless rows are appended to an existing file, which
                // gets rows only.
                var headerWritten = isAppend && File.Exists(filePath);
                // When isAppend is false, an existing file is replaced and gets a header. When
                // isAppend is true and the file exists, rows are added after its content.
                using (StreamWriter streamWriter = new StreamWriter(filePath, isAppend,Encoding.Default))
                {
                    var stringBuilder = new StringBuilder();
                    if (!headerWritten)
                    {
                        for (var i = 0; i < dataTable.Columns.Count; i++)
                        {
                            // Each value, the last one in a row included, is followed by a tab,
                            // and each row ends with Environment.NewLine, so the .xls file holds
                            // tab-separated text.
                            stringBuilder.Append(dataTable.Columns[i].ColumnName + "\t");
                        }
                        stringBuilder.Append(Environment.NewLine);
                    }
                    for (var j = 0; j < dataTable.Rows.Count; j++)
                    {
                        for (var k = 0; k < dataTable.Columns.Count; k++)
                        {
                            stringBuilder.Append(dataTable.Rows[j][k].ToString() + "\t");
                        }
                        stringBuilder.Append(Environment.NewLine);
                    }

                     streamWriter.Write(stringBuilder.ToString());
                     streamWriter.Flush();
                     streamWriter.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unwritable path, is logged and turned into false.
                Log.Critical(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 将datatable中数据导入到EXcel
        /// </summary>
        /// <param name="streamWriter">文件句柄</param>
        /// <param name="dataTable">原始表格数据</param>
        /// <param name="filePath">Excel保存路径</param>
        /// <param name="isAppend">是否追加</param>
        /// <returns>保存成功返回true；反之亦然</returns>
        public static bool ExportExcelFile(ref StreamWriter streamWriter, DataTable dataTable, string filePath, bool isAppend = false)
        {
            try
            {
                // As above; once the stream is open, its header has been written already.
                var headerWritten = streamWriter != null || (isAppend && File.Exists(filePath));

                // A writer is opened only when the caller passes none. It is handed back through
                // the ref parameter and stays open, so the caller must keep it and later close it.
                if (streamWriter == null)
                {
                    streamWriter = new StreamWriter(filePath, isAppend, Encoding.Default);
                }
             
                var stringBuilder = new StringBuilder();
                if (!headerWritten)
                {
                    for (var i = 0; i < dataTable.Columns.Count; i++)
                    {
                        stringBuilder.Append(dataTable.Columns[i].ColumnName + "\t");
                    }
                    stringBuilder.Append(Environment.NewLine);
                }
                for (var j = 0; j < dataTable.Rows.Count; j++)
                {
                    for (var k = 0; k < dataTable.Columns.Count; k++)
                    {
                        stringBuilder.Append(dataTable.Rows[j][k].ToString() + "\t");
                    }
                    stringBuilder.Append(Environment.NewLine);
                }

                streamWriter.Write(stringBuilder.ToString());
                // Flushed after each batch, so the file holds every exported row while the writer
                // stays open.
                streamWriter.Flush();

                return true;
            }
            catch (Exception ex)
            {
                Log.Critical(ex.Message);
                // On failure the writer is closed and set to null, so the caller's next call opens
                // a new one. Because that call appends to a file that already exists, it skips the
                // header.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter.Dispose();
                    streamWriter = null;
                }
                return false;
            }
        }
    }
}
