using System;

namespace OLP_CommTools.Interface
{
    /// <summary>
    /// 数据更新接口
    /// </summary>
    public interface ICommSysUpgrade
    {
        /// <summary>
        /// 绑定调用回调方式
        /// </summary>
        /// <param name="func">内部传参数(进度，发送/接收)</param>
        void BindingInvoke(Action<float, string> func);

        /// <summary>
        /// 通信接口 -- 添加需要执行的指令 协议交互类
        /// 所用该方法之后结果不进行返回，需要验证数据是否正确由调用回调方式实现
        /// </summary>
        /// <param name="sendData">发送的指令</param>
        /// <param name="recvData">接收的指令(接收如果不为空且没有设置回调的话判定为指令相同即为成功)</param>
        /// <param name="retryCount">失败重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">回调方式,传入的参数代表接收指令</param>
        void AddDataItemProc(string sendData, string recvData = null, ushort retryCount = 3, ushort timeOut = 5, Func<byte[], bool> func = null, string desc = "");

        /// <summary>
        /// 通信接口 -- 添加需要执行的指令 协议交互类
        /// 所用该方法之后结果不进行返回，需要验证数据是否正确由调用回调方式实现
        /// </summary>
        /// <param name="sendData">发送的指令</param>
        /// <param name="retryCount">失败重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">回调方式,传入的参数代表接收指令</param>
        void AddDataItemProc(string sendData, ushort recvDataLen, ushort retryCount = 3, ushort timeOut = 5, Func<byte[], bool> func = null, string desc = "");


        /// <summary>
        /// 通信接口 -- 添加需要执行的指令 协议交互类
        /// 所用该方法之后结果不进行返回，需要验证数据是否正确由调用回调方式实现
        /// </summary>
        /// <param name="sendData">发送的指令</param>
        /// <param name="recvData">接收的指令(接收如果不为空且没有设置回调的话判定为指令相同即为成功)</param>
        /// <param name="retryCount">失败重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">回调方式,传入的参数代表接收指令</param>
        void AddDataItemProc(byte[] sendData, byte[] recvData = null, ushort retryCount = 3, ushort timeOut = 5, Func<byte[], bool> func = null, string desc = "");

        /// <summary>
        /// 通信接口 -- 添加需要执行的指令 协议交互类
        /// 所用该方法之后结果不进行返回，需要验证数据是否正确由调用回调方式实现
        /// </summary>
        /// <param name="sendData">发送的指令</param>
        /// <param name="retryCount">失败重试次数</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="func">回调方式,传入的参数代表接收指令</param>
        void AddDataItemProc(byte[] sendData, ushort recvDataLen, ushort retryCount = 3, ushort timeOut = 5, Func<byte[], bool> func = null, string desc = "");


        /// <summary>
        /// 清空保存的指令
        /// </summary>
        void Clear();

        /// <summary>
        /// 启动更新
        /// </summary>
        void Start();

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();
    }
}
