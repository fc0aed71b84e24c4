/*
 * Appends each queued string as one line to the file named by its path. Each call opens one writer
 * per file and drains that file's queue in order, so items queued during the drain are written
 * too. Encoding.Default ties the bytes written to the platform's default encoding.
 */
using OLP_CommBase.Base;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OLP_CommBase.Util
{
    /// <summary>
    /// 字符串数据逐行追加写入文件（CSV）
    /// </summary>
    public class WriteStringData2File : BaseWriteFileData<string>
    {
        protected override void WriteFileData(Dictionary<string, ConcurrentQueue<string>> dataList)
        {
            string data;
            foreach (var key in dataList.Keys)
            {
                using (StreamWriter writer = new StreamWriter(key, true, Encoding.Default))
                {
                    while (dataList[key].TryDequeue(out data))
                    {
                        writer.WriteLine(data);
                    }
                }
            }
        }
    }
}
