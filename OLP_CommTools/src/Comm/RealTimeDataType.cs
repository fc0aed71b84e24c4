namespace OLP_CommTools.Comm
{
    /// <summary>
    /// 实时数据保存数据类型
    /// </summary>
    public enum RealTimeDataType
    {
        /// <summary>
        /// Scaled reading with its decimal point applied.
        /// </summary>
        COMM_LOWVOL = 0,    //真实值
        /// <summary>
        /// Raw register value with no decimal point applied.
        /// </summary>
        COMM_HEIGHTVOL = 1,  //原始值（无小数点）
    }

    /// <summary>
    /// 实时数据保存文件类型
    /// </summary>
    public enum RealTimeFileType
    {
        CSV = 0,
        XLS = 1,
        CSVANDXLS = 2,
    }
}
