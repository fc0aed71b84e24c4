/*
 * Computes MD5 digests of text as upper-case hexadecimal strings; the shorter variants are cut
 * from the middle of the full 32-character form.
 */
using System.Text;

namespace DalnoTia.Util
{
    public class MD5Util
    {
        /// <summary>
        /// MD5加密（32位）
        /// </summary>
        public static string Encrypt_32(string input)
        {
            byte[] data;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Encoding.Default depends on the platform and system settings, so non-ASCII input
                // can give different digests on different machines.
                data = md5.ComputeHash(Encoding.Default.GetBytes(input));
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each of the 16 bytes gives two lower-case hex digits, 32 characters in all,
                // which are then upper-cased.
                stringBuilder.Append(data[i].ToString("x2"));
            }
            return stringBuilder.ToString().ToUpper();
        }

        /// <summary>
        /// MD5加密（16位）
        /// </summary>
        public static string Encrypt_16(string input)
        {
            // Takes characters 8 to 23, that is digest bytes 4 to 11; Encrypt_8 and Encrypt_4 take
            // the first 8 and 4 of those same characters.
            return Encrypt_32(input).Substring(8, 16);
        }

        /// <summary>
        /// MD5加密（8位）
        /// </summary>
        public static string Encrypt_8(string input)
        {
            return Encrypt_32(input).Substring(8, 8);
        }

        /// <summary>
        /// MD5加密（4位）
        /// </summary>
        public static string Encrypt_4(string input)
        {
            return Encrypt_32(input).Substring(8, 4);
        }
    }
}
