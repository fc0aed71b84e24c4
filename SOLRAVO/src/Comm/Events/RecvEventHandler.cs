using SOLRAVO.Config;

namespace SOLRAVO.Comm.Events
{
    /// <summary>
    /// EthernetReceiveDatad自定义事件处理委托
    /// </summary>
    public delegate void RecvEventHandler(RecvEventArgs args);
}
