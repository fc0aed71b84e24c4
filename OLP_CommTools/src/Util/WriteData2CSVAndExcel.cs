/*
 * Saves queued semicolon-separated lines per file key, both as a .csv file and as a tab-separated
 * .xls file. One CSV stream, one XLS stream and one DataTable are kept per key between calls.
 * WriteFileData drains each key's queue and appends every non-empty line to the CSV stream. It
 * turns the key's first line into table columns and later lines into rows, then hands the rows to
 * CommUtils.ExportExcelFile. Stop releases all per-key state, so the next write opens the files
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.IO;
using System.Collections.Concurrent;
using OLP_CommBase.Base;

namespace OLP_CommTools.Util
{
    /// <summary>
    /// 数据写入CSV/XLS文件
    /// </summary>
    public class WriteData2CSVAndExcel : BaseWriteFileData<string>
    {
        /// <summary>
        /// 获取或者设置数据缓冲（每个文件一个）
        /// </summary>
        private Dictionary<string, DataTable> m_TempDataTableList { get; set; }

        /// <summary>
        /// CSV文件流状态（每个文件一个）
        /// </summary>
        private Dictionary<string, StreamWriter> m_StreamCSVWriterList;

        /// <summary>
        /// XLS文件流状态（每个文件一个）
        /// </summary>
        private Dictionary<string, StreamWriter> m_StreamExcelWriterList;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WriteData2CSVAndExcel()
        {
            this.m_TempDataTableList = new Dictionary<string, DataTable>();

            this.m_StreamCSVWriterList = new Dictionary<string, StreamWriter>();
            this.m_StreamExcelWriterList = new Dictionary<string, StreamWriter>();
        }

        /// <summary>
        /// 强制结束保存数据到文件
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            // The header-seeded tables and all streams are reset, so the next write starts new
            // tables.
            foreach (var tempDataTable in this.m_TempDataTableList.Values)
            {
                tempDataTable.Dispose();
            }
            this.m_TempDataTableList.Clear();

            // Both stream maps are closed in one pass. Null entries, left by a failed XLS export,
            // are skipped.
            foreach (var streamWriter in this.m_StreamCSVWriterList.Values.Concat(this.m_StreamExcelWriterList.Values))
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
            }
            this.m_StreamCSVWriterList.Clear();
            this.m_StreamExcelWriterList.Clear();
        }
        /// <summary>
        /// 写数据到CSV && XLS文件
        /// </summary>
        /// <param name="dataList">需要保存的数据</param>
        protected override void WriteFileData(Dictionary<string, ConcurrentQueue<string>> dataList)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return;
            }
            string context;
            foreach (var key in dataList.Keys)
            {
                // Lines queued under an empty key stay in their queue.
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                // Each file key has its own table and streams, so its lines go to its own files.
                DataTable tempDataTable;
                StreamWriter streamCSVWriter, streamExcelWriter;
                this.m_TempDataTableList.TryGetValue(key, out tempDataTable);
                this.m_StreamCSVWriterList.TryGetValue(key, out streamCSVWriter);
                this.m_StreamExcelWriterList.TryGetValue(key, out streamExcelWriter);
                // Drains until the queue reads empty, so lines added during the loop are written
                // in this call too.
                while (dataList[key].Count > 0)
                {
                    if (!dataList[key].TryDequeue(out context))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(context))
                    {
                        continue;
                    }
                    // The key's CSV stream is opened on its first line and then kept.
                    if (streamCSVWriter == null)
                    {
                        // Path.ChangeExtension maps a key such as run1.dat to run1.csv. The file
                        // is opened for append, so earlier content is kept.
                        streamCSVWriter = new StreamWriter(Path.ChangeExtension(key, "csv"), true, Encoding.Default);
                        this.m_StreamCSVWriterList[key] = streamCSVWriter;
                    }
                    streamCSVWriter.WriteLine(context);
                    // Flushed per line, so the CSV holds every line written even before Stop
                    // closes the stream.
                    streamCSVWriter.Flush();

                    // The CSV gets every line, the header included. The table takes its columns
                    // from the key's first line, without the field after the last ';', and only
                    // later lines become rows.
                    if (tempDataTable == null)
                    {
                        tempDataTable = new DataTable(Path.GetFileNameWithoutExtension(key));
                        this.m_TempDataTableList[key] = tempDataTable;
                        var values = context.Split(';');
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            tempDataTable.Columns.Add(values[i]);
                        }

                    }
                    else
                    {
                        var values = context.Split(';');
                        var temp = tempDataTable.NewRow();

                        // Extra fields are cut at the column count, and missing ones stay empty.
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            if (i >= tempDataTable.Columns.Count)
                                break;
                            temp[i] = values[i];
                        }
                        tempDataTable.Rows.Add(temp);
                    }
                }
                if(CommUtils.ExportExcelFile(ref streamExcelWriter, tempDataTable, 
                    Path.ChangeExtension(key, "xls"), true))
                {
                     // Rows are cleared only on success. After a failed export they stay and are
                     // written with the next batch.
                     tempDataTable.Rows.Clear();
                }
                // Stored back because the call may have opened a new writer, or set it to null
                // after a failure.
                this.m_StreamExcelWriterList[key] = streamExcelWriter;
            }
        }
    }
}
