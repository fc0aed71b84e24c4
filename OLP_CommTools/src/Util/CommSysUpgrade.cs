/*
 * Runs a device upgrade as a list of send-and-wait steps over a serial port control, and reports
 * progress and messages to one bound callback. AddDataItemProc queues steps under fresh GUID keys.
 * Start then walks the steps on the calling thread, sending each command tagged with its step key
 * and polling a reply flag. Upgrade_RecvEvent, attached to the port in the constructor, sets that
 * flag only for replies tagged with the current step key, after comparing them with the expected
 * bytes or the step's check delegate. The run ends when a step gets no accepted reply after its
 * retries, or when Stop clears the running flag.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DORDEVIO;

using OLP_CommTools.Interface;
using OLP_CommTools.Comm;

using SOLRAVO.Comm.Events;

namespace OLP_CommTools.Util
{
    public class CommSysUpgrade : ICommSysUpgrade
    {
        /// <summary>
		/// 获取或者设置升级程序回调代理
		/// </summary>
        private Action<float, string> ActionInvoke { get; set; }

        /// <summary>
        /// 获取或者设置当前升级程序状态
        /// </summary>
        private bool m_IsRunning { get; set; }

        /// <summary>
        /// 获取或者设置回复升级程序响应状态
        /// </summary>
        private bool m_RecvCmdState { get; set; }

        /// <summary>
        /// 获取或者设置升级端口
        /// </summary>
        private DALRALIX_SerialPort_Ctrl m_Comm_Data_Proc { get; set; }

        /// <summary>
        /// 获取或者设置升级参数列表
        /// </summary>
        private Dictionary<string, UpgradeDataItem> m_UpgradeDataItemList { get; set; }

        /// <summary>
        /// 获取或者设置当前步骤的键
        /// </summary>
        private string m_CurrStepKey { get; set; }

        /// <summary>
        /// 获取或者设置升级进度
        /// </summary>
        private float m_UpgradePercent { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comm_Data_Proc">升级端口</param>
        public CommSysUpgrade(DALRALIX_SerialPort_Ctrl comm_Data_Proc)
        {
            this.m_IsRunning = false;
            this.m_RecvCmdState = false;
            this.m_UpgradePercent = 0.0f;

            this.m_Comm_Data_Proc = comm_Data_Proc;
            this.m_UpgradeDataItemList = new Dictionary<string, UpgradeDataItem>();
            this.ActionInvoke = null;

            if (this.m_Comm_Data_Proc != null)
            {
                // The handler is attached only when a port is given. Without it, no reply can set
                // the flag.
                this.m_Comm_Data_Proc._RecvEvent += Upgrade_RecvEvent;
            }
        }

        /// <summary>
        /// 绑定升级程序回调代理
        /// </summary>
        /// <param name="func">升级程序回调方法</param>
        public void BindingInvoke(Action<float, string> func)
        {
            // Replaces any earlier callback. Null turns reporting off.
            this.ActionInvoke = func;
        }

        /// <summary>
        /// 添加STRING升级参数
        /// </summary>
        /// <param name="sendData">发送命令</param>
        /// <param name="recvData">接收命令</param>
        /// <param name="retryCount">重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">校验接收数据的方法</param>
        /// <param name="desc">当前步骤描述</param>
        public void AddDataItemProc(string sendData, string recvData = null, ushort retryCount = 3, ushort timeOut = 5, 
            Func<byte[], bool> func = null, string desc = "")
        {
            // A new GUID key per call keeps steps distinct, so the same command can be added
            // twice. The strings become bytes through Encoding.Default, and a null reply stays
            // null, meaning there is no fixed reply to compare.
            this.m_UpgradeDataItemList.Add(Guid.NewGuid().ToString(), new UpgradeDataItem()
            {
                SendData = Encoding.Default.GetBytes(sendData),
                RecvData = recvData == null ? null : Encoding.Default.GetBytes(recvData),
                RetryCount = retryCount,
                TimeOut = timeOut,
                Description = desc,
                Func = func,
            });
        }

        /// <summary>
        /// 添加STRING升级参数
        /// </summary>
        /// <param name="sendData">发送命令</param>
        /// <param name="recvDataLen">接收设备</param>
        /// <param name="retryCount">重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">校验接收数据的方法</param>
        /// <param name="desc">当前步骤描述</param>
        public void AddDataItemProc(string sendData, ushort recvDataLen, ushort retryCount = 3, ushort timeOut = 5,
            Func<byte[], bool> func = null, string desc = "")
        {
            // Only the reply length is set and RecvData stays null. The step therefore passes on
            // any non-empty reply, or on its check delegate's result, and the length is passed to
            // SendData.
            this.m_UpgradeDataItemList.Add(Guid.NewGuid().ToString(), new UpgradeDataItem()
            {
                SendData = Encoding.Default.GetBytes(sendData),
                RecvDataLen = recvDataLen,
                RetryCount = retryCount,
                TimeOut = timeOut,
                Description = desc,
                Func = func,
            });
        }

        /// <summary>
        /// 添加BYTE[]升级参数
        /// </summary>
        /// <param name="sendData">发送命令</param>
        /// <param name="recvData">接收命令</param>
        /// <param name="retryCount">重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">校验接收数据的方法</param>
        /// <param name="desc">当前步骤描述</param>
        public void AddDataItemProc(byte[] sendData, byte[] recvData = null, ushort retryCount = 3, ushort timeOut = 5,
            Func<byte[], bool> func = null, string desc = "")
        {
            this.m_UpgradeDataItemList.Add(Guid.NewGuid().ToString(), new UpgradeDataItem()
            {
                SendData = sendData,
                RecvData = recvData,
                RetryCount = retryCount,
                TimeOut = timeOut,
                Description = desc,
                Func = func,
            });
        }

        /// <summary>
        /// 添加BYTE[]升级参数
        /// </summary>
        /// <param name="sendData">发送命令</param>
        /// <param name="recvDataLen">接收命令</param>
        /// <param name="retryCount">重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">校验接收数据的方法</param>
        /// <param name="desc">当前步骤描述</param>
        public void AddDataItemProc(byte[] sendData, ushort recvDataLen, ushort retryCount = 3, ushort timeOut = 5,
            Func<byte[], bool> func = null, string desc = "")
        {
            this.m_UpgradeDataItemList.Add(Guid.NewGuid().ToString(), new UpgradeDataItem()
            {
                SendData = sendData,
                RecvDataLen = recvDataLen,
                RetryCount = retryCount,
                TimeOut = timeOut,
                Description = desc,
                Func = func,
            });
        }

        /// <summary>
        /// 清除升级参数
        /// </summary>
        public void Clear()
        {
            // Removes all steps. With none left, a later Start reports the empty list and ends at
            // once.
            this.m_UpgradeDataItemList.Clear();
        }

        /// <summary>
        /// 升级程序开始执行
        /// </summary>
        public void Start()
        {
            this.m_IsRunning = true;
            // Runs the whole upgrade synchronously on this thread. Start returns only after
            // success, failure, or a Stop made from another thread or from the callback.
            BeginUpgrade();
        }

        /// <summary>
        /// 升级程序停止执行
        /// </summary>
        public void Stop()
        {
            // A running step is not interrupted. The loop notices the cleared flag before its next
            // send.
            EndUpgrade();
        }

        /// <summary>
        /// 开始执行升级程序
        /// </summary>
        private void BeginUpgrade()
        {
            this.m_UpgradePercent = 0.0f;

            if (this.m_UpgradeDataItemList.Count == 0)
            {
                CallEvent(this.m_UpgradePercent, "Upgrade parameter is empty.");
                EndUpgrade();
                return;
            }

            int count = 0;

            CallEvent(this.m_UpgradePercent, "Start upgrade...");

            foreach (var key in this.m_UpgradeDataItemList.Keys)
            {
                // The reply flag is reset per step, and only replies named with this step's key
                // are taken, so a reply to an earlier step cannot pass this one.
                this.m_CurrStepKey = key;
                this.m_RecvCmdState = false;

                var item = this.m_UpgradeDataItemList[key];
                // A local copy, so each step's retries start from its own count and the item keeps
                // its value for later runs.
                var retryCount = item.RetryCount;

                count++;
                // Progress is set before the step is sent, so it gives the share of steps reached.
                // With 4 steps it reads 25, 50, 75 and 100.
                this.m_UpgradePercent = (float)count / this.m_UpgradeDataItemList.Count * 100.0f;

                do
                {
                    if (!this.m_IsRunning)
                    {
                        CallEvent(this.m_UpgradePercent, "Upgrade end.");
                        return;
                    }

                    CallEvent(this.m_UpgradePercent, string.Format("Send --> {0}({1})", item.Description, ConvertBytes2HexString(item.SendData)));

                    // The step key goes out as the request name so replies can be matched back to
                    // the step. RecvDataLen is the stored array's length when a fixed reply is
                    // set, else the given length (1 by default).
                    this.m_Comm_Data_Proc.SendData(item.SendData, 
                        key, item.RecvDataLen, -1);
                    
                    // Waits up to TimeOut periods of 10 ms each, so the default 5 gives about 50
                    // ms. The wait returns early once the handler sets the flag.
                    Delay(item.TimeOut);

                    // A step with no fixed reply is sent once, with no retry. A step with a fixed
                    // reply is resent until it is accepted or the retries run out; for example,
                    // RetryCount 3 gives at most three sends.
                    if (item.RecvData == null || item.RecvData.Length == 0 || this.m_RecvCmdState)
                    {
                        break;
                    }

                    retryCount--;
                } while (retryCount > 0);

                // Steps with no fixed reply also reach this check. They fail too unless some reply
                // was accepted during their single wait.
                if (!this.m_RecvCmdState)
                {    
                    // The running flag is cleared before the failure message, so a callback
                    // already sees the run as stopped.
                    EndUpgrade();
                    CallEvent(this.m_UpgradePercent, "Upgrade failed.");
                    return;
                }
            }

            EndUpgrade();
            // Every earlier step returned on failure, so this tests the last step's flag.
            if (this.m_RecvCmdState)
            {
                CallEvent(this.m_UpgradePercent, "Upgrade successfully.");
            }
        }

        /// <summary>
        /// 停止升级程序
        /// </summary>
        private void EndUpgrade()
        {
            this.m_IsRunning = false;
        }

        /// <summary>
        /// 获取升级端口声生的接收事件
        /// </summary>
        /// <param name="args"></param>
        private void Upgrade_RecvEvent(RecvEventArgs args)
        {
            // Empty replies are dropped and never change the flag.
            if (args == null || args.RecvData == null || args.RecvData.Length == 0)
                return;

            // Replies are matched by the step key passed to SendData. Names other than the
            // current step's are ignored.
            if (args.Name != this.m_CurrStepKey || !this.m_UpgradeDataItemList.ContainsKey(args.Name))
                return;

            var item = this.m_UpgradeDataItemList[args.Name];

            // With no fixed reply, the check delegate decides, and without a delegate any
            // non-empty reply is accepted. This branch sends no Recv message.
            if (item.RecvData == null || item.RecvData.Length == 0)
            {
                if (item.Func != null)
                {
                    this.m_RecvCmdState = item.Func.Invoke(args.RecvData);
                    return;
                }

                this.m_RecvCmdState = true;
                return;
            }

            // A fixed reply is a prefix match: expected {0x06} accepts {0x06, 0x0D}. A reply
            // shorter than expected leaves the flag as it was.
            if (args.RecvData.Length >= item.RecvData.Length)
            {
                this.m_RecvCmdState = true;
                for (var i = 0; i < item.RecvData.Length; i++)
                {
                    if (args.RecvData[i] != item.RecvData[i])
                    {
                        this.m_RecvCmdState = false;
                        break;
                    }
                }
            }

            // The check delegate, if set, overrides the prefix result, so it alone decides the
            // step.
            if (item.Func != null)
            {
                this.m_RecvCmdState = item.Func.Invoke(args.RecvData);
            }

            CallEvent(this.m_UpgradePercent,
                string.Format("Recv --> {0}({1})", item.Description, ConvertBytes2HexString(args.RecvData)));
        }

        /// <summary>
        /// 调用绑定的回调方法
        /// </summary>
        /// <param name="percent">升级进度块</param>
        /// <param name="msg">回传消息</param>
        private void CallEvent(float percent, string msg)
        {
            // Without a bound callback, progress and messages are dropped.
            if (this.ActionInvoke != null)
            {
                this.ActionInvoke(percent, msg);
            }
        }

        /// <summary>
        /// 延时
        /// </summary>
        /// <param name="count">等待周期</param>
        private void Delay(int count = 5)
        {
            while (count > 0)
            {
                System.Threading.Thread.Sleep(10);
                // The flag is read after each sleep, so an accepted reply ends the wait within
                // about 10 ms.
                if (this.m_RecvCmdState)
                {
                    break;
                }
                count--;
            }
        }

        /// <summary>
        /// 二进制数据转字符串
        /// </summary>
        /// <param name="data">待转换的字符</param>
        /// <returns>转换后的字符串</returns>
        private string ConvertBytes2HexString(byte[] data)
        {
            string result = string.Empty;
            if (data == null || data.Length == 0)
            {
                return result;
            }

            // Each byte is written in upper-case hex without zero padding, after a space. {0x0A,
            // 0xFF} gives " A FF ".
            result = " ";

            foreach (var by in data)
            {
                result += Convert.ToString(by, 16).ToUpper();
                result += " ";
            }

            return result;
        }
    }
}
