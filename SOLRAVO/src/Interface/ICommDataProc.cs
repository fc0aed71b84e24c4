using SOLRAVO.Comm.Events;

namespace SOLRAVO.Interface
{
    public interface ICommDataProc
    {
        /// <summary>
        /// 命令开始轮询
        /// </summary>
        void Start();

        /// <summary>
        /// 暂停当前通讯
        /// </summary>
        void Pause();

        /// <summary>
        /// 停止当前通讯
        /// </summary>
        void Stop();

        /// <summary>
        /// 停止手动发送数据
        /// </summary>
        void StopManualSend();

        /// <summary>
        /// 发送指定的数据
        /// </summary>
        /// <param name="data"></param>
        void SendData(byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1);

        /// <summary>
        /// 发送指定的数据
        /// </summary> 
        void SendData(byte ID, short funcCode, short addr, short dataLen, byte[] data, string name = "", ushort recvDataLen = 0, int timeout = -1);

        /// <summary>
        /// 接收数据
        /// </summary> 
        void RecvData();

        /// <summary>
        /// Raised with raw replies to manual sends.
        /// </summary>
        event RecvEventHandler RecvEvent;

        void DisableEvent();

        int GetSendCount();
        int GetRecvCount();
        int GetErrorCount();

        bool GetCommState();

        /// <summary>
        /// Returns the check number used both as the CRC seed and in the address search.
        /// </summary>
        ushort GetRandomNum();
    }
}
