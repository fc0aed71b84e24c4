using System;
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
        /// 获取或者设置数据缓冲
        /// </summary>
        private DataTable m_TempDataTable { get; set; }

        /// <summary>
        /// CSV文件流状态
        /// </summary>
        private StreamWriter m_StreamCSVWriter;

        /// <summary>
        /// XLS文件流状态
        /// </summary>
        private StreamWriter m_StreamExcelWriter;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WriteData2CSVAndExcel()
        {
            this.m_TempDataTable = null;

            this.m_StreamCSVWriter = null;
            this.m_StreamExcelWriter = null;
        }

        /// <summary>
        /// 强制结束保存数据到文件
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            // The header-seeded table and both streams are reset, so the next write starts a new
            // table.
            if (this.m_TempDataTable != null)
            {
                this.m_TempDataTable.Dispose();
                this.m_TempDataTable = null;
            }

            if (this.m_StreamCSVWriter != null)
            {
                this.m_StreamCSVWriter.Close();
                this.m_StreamCSVWriter.Dispose();
                this.m_StreamCSVWriter = null;
            }

            if (this.m_StreamExcelWriter != null)
            {
                this.m_StreamExcelWriter.Close();
                this.m_StreamExcelWriter.Dispose();
                this.m_StreamExcelWriter = null;
            }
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
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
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
                    // The CSV stream is opened from the first key only and then kept. Later keys
                    // with other paths still write to this first file.
                    if (this.m_StreamCSVWriter == null)
                    {
                        this.m_StreamCSVWriter = new StreamWriter(Path.ChangeExtension(key, "csv"), true, Encoding.Default);
                    }
                    this.m_StreamCSVWriter.WriteLine(context);
                    this.m_StreamCSVWriter.Flush();

                    // The first line for a fresh table becomes its column names and is not added
                    // as a row.
                    if (this.m_TempDataTable == null)
                    {
                        this.m_TempDataTable = new DataTable(Path.GetFileNameWithoutExtension(key));
                        var values = context.Split(';');
                        // The last field after the final ';' is dropped. For "a;b;" that gives two
                        // columns, a and b.
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            this.m_TempDataTable.Columns.Add((values[i]));
                        }

                    }
                    else
                    {
                        var values = context.Split(';');
                        var temp = this.m_TempDataTable.NewRow();

                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            // Extra fields beyond the header's column count are discarded.
                            if (i >= this.m_TempDataTable.Columns.Count)
                                break;
                            temp[i] = values[i];
                        }
                        this.m_TempDataTable.Rows.Add(temp);
                    }
                }
                // The rows are cleared only on success, so a failed export is resent with the next
                // batch.
                if(CommUtils.ExportExcelFile(ref this.m_StreamExcelWriter, this.m_TempDataTable, 
                    Path.ChangeExtension(key, "xls"), true))
                {
                     this.m_TempDataTable.Rows.Clear();
                }
            }
        }
    }
}
