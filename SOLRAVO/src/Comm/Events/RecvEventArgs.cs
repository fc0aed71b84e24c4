namespace SOLRAVO.Comm.Events
{
    /// <summary>
    /// 接收数据事件参数
    /// </summary>
    public class RecvEventArgs
    {
        /// <summary>
        /// 手动发送时给定的名称（CAN：帧ID）
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 接收到的数据
        /// </summary>
        public byte[] RecvData { get; set; }
    }
}
