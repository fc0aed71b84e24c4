namespace SOLRAVO.Comm.Events
{
    /// <summary>
    /// 接收数据事件处理委托
    /// </summary>
    public delegate void RecvEventHandler(RecvEventArgs args);
}
