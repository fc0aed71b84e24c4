using System;

namespace OLP_CommTools.Comm
{
    /// <summary>
    /// 升级程序对象
    /// </summary>
    public class UpgradeDataItem
    {
        /// <summary>
        /// 发送数据
        /// </summary>
        public byte[] SendData { get; set; }

        /// <summary>
        /// 接收数据
        /// </summary>
        public byte[] RecvData { get; set; }

        /// <summary>
        /// Length expected when no reply bytes are given. It defaults to 1 and is only used while
        /// RecvData is null.
        /// </summary>
        ushort m_RecvDataLen = 1;

        /// <summary>
        /// 自定长度的接收数据
        /// </summary>
        public ushort RecvDataLen
        {
            get 
            { 
                // A set RecvData always wins over the stored length. An empty array gives 0 here,
                // not the stored value.
                return RecvData == null ? m_RecvDataLen : (ushort)RecvData.Length; 
            }
            set
            {
                m_RecvDataLen = value;
            }
        }

        /// <summary>
        /// 重试次数
        /// </summary>
        public ushort RetryCount { get; set; }

        /// <summary>
        /// 超时时间单位ms
        /// </summary>
        public ushort TimeOut { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 代理方法
        /// </summary>
        public Func<byte[], bool> Func { get ; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public UpgradeDataItem()
        {
            this.SendData = null;
            this.RecvData = null;
            this.Func = null;
            this.Description = null;
        }
    }
}
