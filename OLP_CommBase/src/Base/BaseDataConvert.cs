/*
 * Static helpers that turn a loosely typed value into a display string, a number or a version text
 * by parsing its trimmed ToString() text under the current culture. Null or unparseable input
 * yields a fallback (defaultVal, 0 or false) rather than an exception from parsing.
 */
using System;

namespace OLP_CommBase.Base
{
    public class BaseDataConvert
    {
        /// <summary>
        /// The result is the parsed number times ratio, formatted with format when one is given,
        /// then followed by unit. For example, "123" with ratio 0.5, format "F1" and unit "V" gives
        /// "61.5V"; "abc" gives defaultVal.
        /// </summary>
        public static string ConvertData2String(object sourceData, float ratio = 1, string format = "", 
            string unit = "", string defaultVal = "---")
        {
            string result = defaultVal;
            if (sourceData == null)
            {
                return result;
            }

            double val;
            // Parsing follows the current culture, so a decimal comma or point is read according
            // to the machine's settings.
            if (double.TryParse(sourceData.ToString().Trim(), out val))
            {
                val = val * ratio;
                if (string.IsNullOrEmpty(format))
                {
                    result = String.Format("{0}{1}", val.ToString(), unit);
                }
                else 
                {
                    result = String.Format("{0}{1}", val.ToString(format), unit);
                }
                
            }

            return result;
        }

        /// <summary>
        /// Null and unparseable text both give 0, and the ratio is not applied to them; "12.5" with
        /// ratio 2 gives 25.
        /// </summary>
        public static double ConvertData2Double(object sourceData, float ratio = 1)
        {
            double result = 0;
            if (sourceData == null)
            {
                return result;
            }

            // On failure TryParse leaves result at 0, so the multiplication is skipped and 0 comes
            // back.
            if (double.TryParse(sourceData.ToString().Trim(), out result))
            {
                result = result * ratio;
            }

            return result;
        }

        public static int ConvertData2Int(object sourceData)
        {
            // Text that does not parse, or whose value is outside the int range, gives 0.
            // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
            double result = 0;
            if (sourceData == null)
            {
                // Convert.ToInt32 of the 0.0 default is 0.
                return Convert.ToInt32(result);
            }

            double.TryParse(sourceData.ToString().Trim(), out result);
            return result >= int.MinValue && result <= int.MaxValue ? Convert.ToInt32(result) : 0;
        }

        /// <summary>
        /// Nothing is parsed or converted: a ushort[] comes back as the same reference, and any
        /// other object or null gives null.
        /// </summary>
        public static ushort[] ConvertData2ByteArr(object sourceData)
        {
            return sourceData as ushort[];
        }

        public static byte ConvertData2Byte(object sourceData)
        {
            byte result = 0;
            if (sourceData == null)
            {
                return result;
            }

            // Text that is not a whole number from 0 to 255, such as "300", "-1" or "1.5", fails
            // to parse and gives 0.
            byte.TryParse(sourceData.ToString().Trim(), out result);
            return result;
        }

        /// <summary>
        /// Returns whether the text parsed as a byte, so a real 0 can be told apart from a failure;
        /// result is 0 when it returns false.
        /// </summary>
        public static bool ConvertData2Byte(object sourceData, out byte result)
        {
            result = 0;
            if (sourceData == null)
            {
                return false;
            }

            return byte.TryParse(sourceData.ToString().Trim(), out result);
        }

        public static string ConvertData2SoftVersion(object sourceData, string defaultVal = "---")
        {
            string result = defaultVal;
            if (sourceData == null)
            {
                return result;
            }

            double val;
            if (double.TryParse(sourceData.ToString().Trim(), out val))
            {
                // For five or more digits, the last four digits become the two lower parts: 10203
                // gives "1.02.03" and 123456 gives "12.34.56".
                if (val >= 10000)
                {
                    string tmp = val.ToString();
                    result = string.Format("{0}.{1}.{2}", tmp.Substring(0, tmp.Length - 4),
                        tmp.Substring(tmp.Length - 4, 2), tmp.Substring(tmp.Length - 2));
                }
                else if (val >= 100)
                {
                    string tmp = val.ToString();
                    // For three or four digits, the last two digits are the minor part: 205 gives
                    // "2.05".
                    result = string.Format("{0}.{1}", tmp.Substring(0, tmp.Length - 2), tmp.Substring(tmp.Length - 2));
                }
                else
                {
                    // Below 100 the major part is 0 and the value is padded to two digits: 7 gives
                    // "0.07".
                    result = string.Format("0.{0}", val.ToString().PadLeft(2, '0'));
                }
            }

            return result;
        }
    }
}
