using System;
using System.Collections.Generic;
using System.Linq;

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
        /// 获取或者设置数据缓冲
        /// </summary>
        private DataTable m_TempDataTable { get; set; }

        /// <summary>
        /// 文件流状态
        /// </summary>
        private StreamWriter m_StreamWriter;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WriteData2Excel()
        {
            this.m_TempDataTable = null;

            this.m_StreamWriter = null;
        }

        /// <summary>
        /// 强制结束保存数据到文件
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (this.m_TempDataTable != null)
            {
                this.m_TempDataTable.Dispose();
                this.m_TempDataTable = null;
            }

            if (this.m_StreamWriter != null)
            {
                this.m_StreamWriter.Close();
                this.m_StreamWriter.Dispose();
                this.m_StreamWriter = null;
            }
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

                    // The first line becomes the column names and is never written as a row here.
                    // The table is then shared by every key until Stop.
                    if (this.m_TempDataTable == null)
                    {
                        this.m_TempDataTable = new DataTable(Path.GetFileNameWithoutExtension(key));
                        var values = context.Split(';');
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            this.m_TempDataTable.Columns.Add((values[i]));
                        }
                    }
                    else
                    {
                        var values = context.Split(';');
                        var temp = this.m_TempDataTable.NewRow();

                        // Like the header, the last split field is skipped, so lines must end with
                        // ';'.
                        for (var i = 0; i < values.Length - 1; i++)
                        {
                            if (i >= this.m_TempDataTable.Columns.Count)
                                break;
                            temp[i] = values[i];
                        }
                        this.m_TempDataTable.Rows.Add(temp);
                    }
                }
                // The stream is kept open across calls. The header is written only when the file
                // did not exist before this call.
                if (CommUtils.ExportExcelFile(ref this.m_StreamWriter, this.m_TempDataTable, 
                    Path.ChangeExtension(key, "xls"), true))
                {
                    // If the export fails, the rows stay and are exported again with the next
                    // batch.
                    this.m_TempDataTable.Rows.Clear();
                }
            }
        }
    }
}
