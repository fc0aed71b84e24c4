/*
 * Tests SerialProtocolDataProc without a port. Requests come from GetReadData, and crafted replies
 * go to UnCode; the sections are read from SysConfig.conf, and decoding uses DecodeMethods.cs.
 * xUnit makes a new instance for each test, so m_Config and m_DataSet start fresh even though the
 * tests change them. The static script helper is shared. Reply builds frames with a valid CRC, so
 * each test changes only the part it checks.
 */
using OLP_CommBase.Util;
using SOLRAVO;
using SOLRAVO.Config;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>SerialProtocolDataProc's rules with the shipped SysConfig.conf and DecodeMethods.cs.</summary>
    public class SerialProtocolTests
    {
        private readonly Dictionary<string, SerialCommDataUnit> m_Config = SysConfigFile.ReadSerial("SysConfig.conf");
        private readonly Dictionary<string, Dictionary<string, object>> m_DataSet = new Dictionary<string, Dictionary<string, object>>();
        private static readonly CSScriptHelper Script = new CSScriptHelper("DecodeMethods.cs");

        private SerialProtocolDataProc NewProc(ushort randomNum, int crcMode)
        {
            // FillDataSet gives each section its property entries. These start out null, as the
            // asserts before any decode show.
            foreach (SerialCommDataUnit unit in m_Config.Values)
                SysConfigFile.FillDataSet(m_DataSet, unit.SendParamItem.SectionName, unit.RecvParamItems);
            SerialProtocolDataProc proc = new SerialProtocolDataProc(randomNum, crcMode, Script);
            proc.InitDataSet(m_DataSet);
            return proc;
        }

        /// <summary>[id, function, 2 x count, registers as big-endian words, standard CRC].</summary>
        private static byte[] Reply(byte function, params ushort[] registers)
        {
            // The device id is 0, and the count byte is 2 per register. For example, Reply(3, 0,
            // 100, 2305, 150) gives 00 03 08 00 00 00 64 09 01 00 96 and then the CRC.
            List<byte> reply = new List<byte> { 0, function, (byte)(registers.Length * 2) };
            foreach (ushort r in registers)
                reply.AddRange(new[] { (byte)(r >> 8), (byte)r });
            ushort crc;
            CRCHelper.CalcStandardCRC(reply.ToArray(), reply.Count, out crc);
            // The CRC is appended low byte first.
            return reply.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        [Fact]
        public void ReadRequestsCarryTheCrcAndTheLearnedDeviceId()
        {
            SerialProtocolDataProc proc = NewProc(0x1234, 100);
            // Device id 0, function 3, start address 0x0064 (100), and count 4, followed by the
            // CRC bytes 04 07.
            Assert.Equal(new byte[] { 0x00, 0x03, 0x00, 0x64, 0x00, 0x04, 0x04, 0x07 }, proc.GetReadData(m_Config["reg_100"]));

            // The DeviceID stored in reg_CheckNum becomes the request's first byte.
            m_DataSet["reg_CheckNum"]["DeviceID"] = 5;
            Assert.Equal(5, proc.GetReadData(m_Config["reg_100"])[0]);

            m_Config["reg_100"].SendParamItem.AddCRC = false;
            // Without the CRC, the frame is the 6 header bytes only.
            Assert.Equal(6, proc.GetReadData(m_Config["reg_100"]).Length);
        }

        [Fact]
        public void CheckNumberRequestUsesTheRandomNumberAsAddressAndCrcFlag()
        {
            SerialProtocolDataProc proc = NewProc(0x0200, 101);
            byte[] request = proc.GetReadData(m_Config["reg_CheckNum"]);
            // The random number 0x0200 appears as the start address, with a count of 1.
            Assert.Equal(new byte[] { 0x00, 0x03, 0x02, 0x00, 0x00, 0x01 }, request.Take(6).ToArray());
            ushort crc;
            CRCHelper.CalculateCRC(request, 6, 0x0200, out crc);
            Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, request.Skip(6).ToArray());

            // A reply checked with the same variant decodes, and the address search then stops.
            List<byte> reply = new List<byte> { 0x07, 0x03, 0x02, 0x00, 0x00 };
            CRCHelper.CalculateCRC(reply.ToArray(), 5, 0x0200, out crc);
            proc.UnCode(reply.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray(), m_Config["reg_CheckNum"]);
            Assert.Equal(7m, m_DataSet["reg_CheckNum"]["DeviceID"]);
            // Once a device id has been learned, the section's Enable is turned off.
            Assert.False(m_Config["reg_CheckNum"].SendParamItem.Enable);
        }

        [Fact]
        public void RepliesWithAnotherFunctionCodeOrABadCrcAreRejected()
        {
            SerialProtocolDataProc proc = NewProc(0, 100);
            byte[] good = Reply(3, 0, 100, 2305, 150);

            // Function 4 does not match the request's function 3, so nothing is decoded.
            proc.UnCode(Reply(4, 0, 100, 2305, 150), m_Config["reg_100"]);
            Assert.Null(m_DataSet["reg_100"]["Voltage"]);

            byte[] badCrc = (byte[])good.Clone();
            // Flipping the last byte breaks the CRC.
            badCrc[badCrc.Length - 1] ^= 0xFF;
            proc.UnCode(badCrc, m_Config["reg_100"]);
            Assert.Null(m_DataSet["reg_100"]["Voltage"]);

            // This reply has only two registers, too few for the Voltage word to be decoded.
            proc.UnCode(Reply(3, 0, 100), m_Config["reg_100"]);
            Assert.Null(m_DataSet["reg_100"]["Voltage"]);

            // A byte count of 10 in a 13-byte frame leaves no room for a CRC: decoded unchecked.
            byte[] longCount = good.Take(11).Concat(new byte[] { 0, 0 }).ToArray();
            // good has 13 bytes: 3 header, 8 data, 2 CRC. Keeping 11 and adding two zero bytes
            // keeps that length with a wrong CRC. A count of 10 then claims bytes up to the
            // frame's end.
            longCount[2] = 10;
            proc.UnCode(longCount, m_Config["reg_100"]);
            Assert.Equal(230.5m, m_DataSet["reg_100"]["Voltage"]);
            // Resetting the value shows that the final, valid frame sets it again.
            m_DataSet["reg_100"]["Voltage"] = null;

            proc.UnCode(good, m_Config["reg_100"]);
            Assert.Equal(230.5m, m_DataSet["reg_100"]["Voltage"]);
        }

        [Fact]
        public void UnaskedFramesAreMatchedToTheirSectionByRegStartAddr()
        {
            SerialProtocolDataProc proc = NewProc(0, 100);
            // With no single section given, the first two data words are read as the start
            // address. Here 0 and 99 match no section, so nothing is decoded.
            proc.UnCode(Reply(3, 0, 99, 2305, 150), m_Config);
            Assert.Null(m_DataSet["reg_100"]["Voltage"]);

            proc.UnCode(Reply(3, 0, 100, 2305, 150), m_Config);
            Assert.Equal(230.5m, m_DataSet["reg_100"]["Voltage"]);

            // BigEnd swaps the 16-bit halves of the address.
            m_Config["reg_100"].SendParamItem.BigEnd = true;
            proc.UnCode(Reply(3, 100, 0, 1000, 150), m_Config);
            // With BigEnd, the words 100 and 0 give address 100, and the data word 1000 decodes to
            // 100.0.
            Assert.Equal(100.0m, m_DataSet["reg_100"]["Voltage"]);
        }
    }
}
