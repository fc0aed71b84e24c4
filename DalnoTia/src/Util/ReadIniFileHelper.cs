/*
 * Reads and writes an INI file through the Windows profile-string API, decoding raw ANSI bytes
 * with the system default encoding. The constructor resolves the file's full path once, and every
 * other method checks that the file still exists before calling the API. Section and key listings
 * come back as one zero-separated byte block that is split into strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace DalnoTia.Util
{
    public class ReadIniFileHelper
    {
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern uint GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Binds the same API entry point to a byte array, so that the zero separators in
        /// multi-string results stay visible for splitting.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Ansi)]
        private static extern uint GetPrivateProfileStringA(string section, string key, string def, byte[] retVal, int size, string filePath);

        /// <summary>
        /// Absolute path fixed by the constructor and passed to every API call.
        /// </summary>
        private string filePath { get; set; }

        /// <summary>
        /// A bare name such as "app.ini" becomes "Config\app.ini"; if that file is missing it
        /// becomes "External\Config\app.ini". FullName then resolves relative paths against the
        /// current directory.
        /// </summary>
        public ReadIniFileHelper(string fileName)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                fileName = Path.Combine("Config", fileName);

            if (!File.Exists(fileName))
                fileName = Path.Combine("External", fileName);
                        
            FileInfo fileInfo = new FileInfo(fileName);
            this.filePath = fileInfo.FullName;               
        }

        /// <summary>
        /// 取整个ini文件的Section
        /// use uint GetPrivateProfileStringA
        /// </summary>
        /// <returns></returns>
        public List<string> GetSections()
        {
            if (File.Exists(filePath))
            {
                List<string> sections = new List<string>();
                //allocate the buffer
                byte[] buffer = new byte[65536];
                //for each string in the buffer, add to array
                uint bufLen = GetPrivateProfileStringA(null, null, null, buffer, buffer.Length, filePath);
                int start = 0;

                // For "A\0B\0\0" bufLen is 4, so zeros at 1 and 3 add "A" and "B" and the list's
                // closing zero is never read.
                for (int i = 0; i < bufLen; i++)
                {
                    if (buffer[i] == 0)
                    {
                        sections.Add(System.Text.Encoding.Default.GetString(buffer, start, i - start));
                        start = i + 1;
                    }
                }
                
                return sections;
            }
            else
                return null;
        }

        /// <summary>
        /// 取Section中所有Key
        /// use uint GetPrivateProfileStringA
        /// </summary>
        /// <param name="SectionName"></param>
        /// <returns></returns>
        public List<string> GetKeys(string SectionName) 
        {
            if (File.Exists(filePath))
            {
                List<string> keys = new List<string>();
                //allocate the buffer
                byte[] buffer = new byte[65536];
                //for each string in the buffer, add to array
                uint bufLen = GetPrivateProfileStringA(SectionName, null, null, buffer, buffer.Length, filePath);
                int start = 0;

                for (int i = 0; i < bufLen; i++)
                {
                    if (buffer[i] == 0)
                    {
                        keys.Add(System.Text.Encoding.Default.GetString(buffer, start, i - start));
                        start = i + 1;
                    }
                }

                return keys;
            }
            else
                return null;
        }
        
        /// <summary>
        /// 读取Ini内容
        /// GetPrivateProfileStringA
        /// </summary>
        /// <param name="Section">The name of section</param>
        /// <param name="Key">The name of key</param>
        /// <param name="NoText">If can't GetData, return this value as a initial value.</param>
        /// <returns></returns>
        public string GetItemData(String Section, String Key, String NoText = "")
        {
            if (File.Exists(filePath))
            {
                // The buffer holds 1024 bytes, so at most 1023 bytes of a value come back, leaving
                // room for the terminator.
                byte[] buffer = new byte[1024];
                // NoText is returned when the key is absent, but a missing file yields an empty
                // string instead.
                uint iLen = GetPrivateProfileStringA(Section, Key, NoText, buffer, buffer.Length, filePath);
                return System.Text.Encoding.Default.GetString(buffer, 0, (int)iLen);
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// 寫入Ini內容
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool WriteIniData(String Section, String Key, String Value)
        { 
            if(File.Exists(filePath))
            {
                // The API returns nonzero on success, and it is only called if the file already
                // exists.
                return WritePrivateProfileString(Section, Key, Value, filePath) != 0;
            }
            else
                return false;
        }    
    }
}
