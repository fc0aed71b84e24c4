using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace OLP_CommBase.Util
{
    public static class BaseUtil
    {
        /// <summary>
        /// 获取枚举的描述，没有描述时返回枚举名
        /// </summary>
        public static string GetEnumDesc(Enum value)
        {
            DescriptionAttribute attr = value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attr == null ? value.ToString() : attr.Description;
        }

        /// <summary>
        /// 文件夹不存在时创建
        /// </summary>
        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// 字节数组转十六进制字符串，如 "01 03 00 0A"
        /// </summary>
        public static string ConvertBytesToString(this byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }
    }
}
