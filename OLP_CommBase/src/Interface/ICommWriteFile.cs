namespace OLP_CommBase.Interface
{
    /// <summary>
    /// 后台写文件接口
    /// </summary>
    public interface ICommWriteFile<T>
    {
        /// <summary>
        /// 添加要写入指定文件的数据
        /// </summary>
        void AddDataToFile(string filePath, T data);

        /// <summary>
        /// 开始写文件
        /// </summary>
        void Start();

        /// <summary>
        /// 停止写文件
        /// </summary>
        void Stop();
    }
}
