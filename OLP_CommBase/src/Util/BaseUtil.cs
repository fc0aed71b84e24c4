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
        /// Resolves a configuration or script file as ReadIniFileHelper does: a bare file name is
        /// looked up under "Config" relative to the current directory, then under "External"; a
        /// name with any directory part is used as given.
        /// </summary>
        public static string GetConfigFilePath(string fileName)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                fileName = Path.Combine("Config", fileName);

            if (!File.Exists(fileName))
                fileName = Path.Combine("External", fileName);

            return new FileInfo(fileName).FullName;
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
