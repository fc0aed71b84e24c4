/*
 * Appends the queued byte arrays of each file path to that file as raw bytes, with no separators.
 * Each call opens each file once and drains its queue in order, so items queued while that file is
 * being drained are written in the same pass; FileShare.ReadWrite lets other handles keep the file
 * open meanwhile.
 */
using OLP_CommBase.Base;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace OLP_CommBase.Util
{
    /// <summary>
    /// 字节数据追加写入文件
    /// </summary>
    public class WriteByteData2File : BaseWriteFileData<byte[]>
    {
        protected override void WriteFileData(Dictionary<string, ConcurrentQueue<byte[]>> dataList)
        {
            byte[] data;
            foreach (var key in dataList.Keys)
            {
                using (FileStream stream = new FileStream(key, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    while (dataList[key].TryDequeue(out data))
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
        }
    }
}
