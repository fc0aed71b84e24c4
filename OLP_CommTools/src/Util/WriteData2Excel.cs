using System.Collections.Generic;

using System.Data;
using System.IO;
using System.Collections.Concurrent;
using OLP_CommBase.Base;

namespace OLP_CommTools.Util
{
    /// <summary>
    /// 数据写入XLS文件
    /// </summary>
    public class WriteData2Excel : BaseWriteFileData<string>
    {
        /// <summary>
        /// 获取或者设置数据缓冲（每个文件一个）
        /// </summary>
        private Dictionary<string, DataTable> m_TempDataTableList { get; set; }

        /// <summary>
        /// 文件流状态（每个文件一个）
        /// </summary>
        private Dictionary<string, StreamWriter> m_StreamWriterList;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WriteData2Excel()
        {
            this.m_TempDataTableList = new Dictionary<string, DataTable>();

            this.m_StreamWriterList = new Dictionary<string, StreamWriter>();
        }

        /// <summary>
        /// 强制结束保存数据到文件
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            foreach (var tempDataTable in this.m_TempDataTableList.Values)
            {
                tempDataTable.Dispose();
            }
            this.m_TempDataTableList.Clear();

            foreach (var streamWriter in this.m_StreamWriterList.Values)
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
            }
            this.m_StreamWriterList.Clear();
        }
        /// <summary>
        /// 写数据到文件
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
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                // Each file key has its own table and stream, so its rows go to its own file.
                DataTable tempDataTable;
                StreamWriter streamWriter;
                this.m_TempDataTableList.TryGetValue(key, out tempDataTable);
                this.m_StreamWriterList.TryGetValue(key, out streamWriter);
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

                    // The key's first line becomes the column names and is never written as a row
                    // here. The table is then kept for that key until Stop.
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

                        // Like the header, the last split field is skipped, so lines must end with
                        // ';'.
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            if (i >= tempDataTable.Columns.Count)
                                break;
                            temp[i] = values[i];
                        }
                        tempDataTable.Rows.Add(temp);
                    }
                }
                // The key's stream is kept open across calls. The header is written only when the
                // file did not exist before this call.
                if (CommUtils.ExportExcelFile(ref streamWriter, tempDataTable, 
                    Path.ChangeExtension(key, "xls"), true))
                {
                    // If the export fails, the rows stay and are exported again with the next
                    // batch.
                    tempDataTable.Rows.Clear();
                }
                this.m_StreamWriterList[key] = streamWriter;
            }
        }
    }
}
