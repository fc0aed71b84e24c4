/*
 * CRC-16 routines over the first n bytes of an array, each returning true and giving its value
 * through an out parameter. Four of them share the reflected CRC-16 loop (initial 0xFFFF,
 * polynomial 0xA001, as in CRC-16/MODBUS) and differ only in the step applied after it.
 * YmodemCRC16 uses the MSB-first polynomial 0x1021 with initial 0, as in CRC-16/XMODEM. GetCRCSum
 * chooses one of the first kind by mode.
 */
namespace OLP_CommBase.Util
{
    /// <summary>
    /// CRC校验
    /// </summary>
    public class CRCHelper
    {
        /// <summary>
        /// /包周期拿取数据的时候，特定通讯协议，不检查包尾
        /// </summary>
        /// <param name="crcMode"></param>
        /// <param name="pByte">数据</param>
        /// <param name="nNumberOfBytes">数据长度=真正数据长度-2</param>
        /// <param name="flagNum">标志位</param>
        /// <param name="pChecksum">结果</param>
        /// <returns></returns>
        public static bool GetCRCSum(int crcMode, byte[] pByte, int nNumberOfBytes, ushort flagNum, out ushort pChecksum)
        {
            // Mode 100 gives the plain CRC and 102 the complemented CRC plus 26. Mode 101 and any
            // other value go to CalculateCRC with flagNum.
            switch (crcMode)
            {
                case 100:
                    return CalcStandardCRC(pByte, nNumberOfBytes, out pChecksum);
                case 102:
                    return CalcStandardCRCEx(pByte, nNumberOfBytes, out pChecksum);
                case 101:
                default:
                    return CalculateCRC(pByte, nNumberOfBytes, flagNum, out pChecksum);
            }
        }
        /// <summary>
        /// 计算CRC
        /// </summary>
        /// <param name="pByte">数据包</param>
        /// <param name="nNumberOfBytes">数据长度=数据长度-2</param>
        /// <param name="flagNum">tcp包为0200H,485包0000H</param>
        /// <param name="pChecksum">返回计算校验值</param>
        /// <returns></returns>
        public static bool CalculateCRC(byte[] pByte, int nNumberOfBytes, ushort flagNum, out ushort pChecksum)
        {
            pChecksum = 0xFFFF;
            // Only pByte[0] to pByte[n-1] are read. A count larger than the array throws
            // IndexOutOfRangeException, and a count of 0 or less leaves 0xFFFF before
            // post-processing.
            for (int i = 0; i < nNumberOfBytes; i++)
            {
                pChecksum = (ushort)(pChecksum ^ pByte[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort wTempFlag;
                    if ((pChecksum & 1) == 1)
                    {
                        wTempFlag = 1;
                    }
                    else
                    {
                        wTempFlag = 0;
                    }

                    // Each bit step shifts right and XORs in 0xA001 when the bit shifted out was
                    // 1.
                    pChecksum = (ushort)(pChecksum >> 1);
                    if (wTempFlag != 0)
                    {
                        pChecksum = (ushort)(pChecksum ^ 0xA001);
                    }
                }

            }
            // The flag bits are forced on, the value is complemented as an int, 26 is added, and
            // the result is cut to 16 bits. For a CRC of 0x1000 and flag 0x0200: 0x1200, then
            // 0xEDFF, then 0xEE19. With no bytes the result is 26.
            pChecksum = (ushort)(~(pChecksum | flagNum) + 26);
            return true;
        }

        /// <summary>
        /// 计算CRC
        /// </summary>
        /// <param name="pByte">数据包</param>
        /// <param name="nNumberOfBytes">数据长度=数据长度-2</param>
        /// <param name="flagNum">485包0000H</param>
        /// <param name="pChecksum">返回计算校验值</param>
        /// <returns></returns>
        public static bool CalculateCRC_485(byte[] pByte, int nNumberOfBytes, ushort flagNum, out ushort pChecksum)
        {
            pChecksum = 0xFFFF;
            for (int i = 0; i < nNumberOfBytes; i++)
            {
                pChecksum = (ushort)(pChecksum ^ pByte[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort wTempFlag;
                    if ((pChecksum & 1) == 1)
                    {
                        wTempFlag = 1;
                    }
                    else
                    {
                        wTempFlag = 0;
                    }

                    pChecksum = (ushort)(pChecksum >> 1);
                    if (wTempFlag != 0)
                    {
                        pChecksum = (ushort)(pChecksum ^ 0xA001);
                    }
                }

            }
            // The arithmetic is the same as in CalculateCRC, so equal inputs give equal results.
            pChecksum = (ushort)(~(pChecksum | flagNum) + 26); 
            return true;
        }

        public static bool CalcStandardCRC(byte[] pByte, int nNumberOfBytes, out ushort pChecksum)
        {
            pChecksum = 0xFFFF;
            for (int i = 0; i < nNumberOfBytes; i++)
            {
                pChecksum = (ushort)(pChecksum ^ pByte[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort wTempFlag;
                    if ((pChecksum & 1) == 1)
                    {
                        wTempFlag = 1;
                    }
                    else
                    {
                        wTempFlag = 0;
                    }
                    pChecksum =(ushort)( pChecksum >> 1);
                    if (wTempFlag != 0)
                    {
                        pChecksum = (ushort)(pChecksum ^ 0xA001);
                    }
                }
            }
            // No post-processing is applied. For the ASCII bytes "123456789" the value is 0x4B37.
            return true;
        }

        public static bool CalcStandardCRCEx(byte[] pByte, int nNumberOfBytes, out ushort pChecksum)
        {
            pChecksum = 0xFFFF;
            for (int i = 0; i < nNumberOfBytes; i++)
            {
                pChecksum = (ushort)(pChecksum ^ pByte[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort wTempFlag;
                    if ((pChecksum & 1) == 1)
                    {
                        wTempFlag = 1;
                    }
                    else
                    {
                        wTempFlag = 0;
                    }
                    pChecksum = (ushort)(pChecksum >> 1);
                    if (wTempFlag != 0)
                    {
                        pChecksum = (ushort)(pChecksum ^ 0xA001);
                    }
                }
            }
            // This equals CalculateCRC with flagNum 0, since OR with 0 changes nothing.
            pChecksum = (ushort)(~pChecksum + 26);
            return true;
        }

        public static bool YmodemCRC16(byte[] pByte, int len, out ushort pChecksum)
        {
            // The running value starts at 0. For the ASCII bytes "123456789" the result is 0x31C3.
            pChecksum = 0x0000;
            for (int i = 0; i < len; ++i)
            {
                // Each byte is XORed into the high byte. Each bit step shifts left and XORs in
                // 0x1021 when the top bit was set.
                pChecksum = (ushort)(pChecksum ^ (pByte[i] << 8));
                for (int j = 0; j < 8; ++j)
                {
                    if ((pChecksum & 0x8000) != 0)
                        pChecksum = (ushort)((pChecksum << 1) ^ 0x1021);
                    else
                        pChecksum = (ushort)(pChecksum << 1);
                }
            }
            return true;
        }
    } 
}
