using System;

namespace OLP_CommTools.Comm
{
    /// <summary>
    /// Describes one live reading and, optionally, a second reading used to check it. Both
    /// delegates start null, so callers must set them before use.
    /// </summary>
    class RTDataItem
    {
        /// <summary>
        /// 获取或者设置数据注册名称
        /// </summary>
        public string RegKey { get; set; }
        /// <summary>
        /// 获取或者设置数据名称
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 获取或者设置校验数据注册名称
        /// </summary>
        public string CheckRegKey { get; set; }
        /// <summary>
        /// 获取或者设置校验数据名称
        /// </summary>
        public string CheckKey { get; set; }
        /// <summary>
        /// 获取或者设置解析数据的方法委托
        /// </summary>
        public Func<object, string> Func { get; set; }
        /// <summary>
        /// 获取或者设置解析数据是否正常的方法委托
        /// </summary>
        public Func<object, bool> CheckFunc { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public RTDataItem()
        {
            this.Func = null;
            this.CheckFunc = null;
        }
    }
}
