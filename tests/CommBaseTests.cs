/*
 * xUnit checks of the base library. They cover log format and level filtering, event filtering on
 * the shared EventHandle instance, the text and number conversions, and the CRC helpers against
 * fixed values. The log and event tests touch process-wide state, so the log level is set back to
 * DEBUG and the event handler is removed in finally.
 */
using OLP_CommBase;
using OLP_CommBase.Base;
using OLP_CommBase.Util;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class CommBaseTests
    {
        [Fact]
        public void LogWritesLeveledLinesAndDropsThoseBelowRecordLevel()
        {
            // Other tests log at the same time into the same file, so lines are told apart by a mark.
            string mark = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // INFO drops Debug lines; the level goes back to DEBUG right after, so later logging
            // elsewhere is unaffected.
            Log.RecordLevel = LOGLEVEL.INFO;
            Log.Debug("dropped line " + mark);
            Log.Info("kept info line " + mark);
            Log.Error("kept error line " + mark);
            // SaveLog takes its own level, here WARNING, which shows in the named file's line.
            Log.SaveLog("named.txt", "named file line " + mark, LOGLEVEL.WARNING);
            Log.RecordLevel = LOGLEVEL.DEBUG;
            Thread.Sleep(1500);

            // All log_*.txt files are joined, so each line is found whichever file it landed in.
            string text = string.Concat(Directory.GetFiles(dir, "log_*.txt").Select(f => File.ReadAllText(f, Encoding.Default)));
            // Each line has the form "[date time] [LEVEL] [...] text" and ends in CRLF.
            Assert.Matches(@"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] \[INFO\] \[.*\] kept info line " + mark + "\r\n", text);
            Assert.Matches(@"\[ERROR\] \[.*\] kept error line " + mark, text);
            Assert.DoesNotContain("dropped line " + mark, text);
            Assert.Matches(@"\[WARNING\] \[.*\] named file line " + mark, File.ReadAllText(Path.Combine(dir, "named.txt")));
        }

        [Fact]
        public void EventHandleDeliversOnTheSharedInstanceUnlessTheTypeIsFilteredOut()
        {
            var received = new System.Collections.Generic.List<int>();
            EventHandle.delegate_Event handler = (t, d) => received.Add(t);
            EventHandle.Instance.InvokeEvent += handler;
            try
            {
                // False filters a type out and true lets it through; 7003, never set, is
                // delivered, and after ClearFilterEvent 7001 gets through again.
                EventHandle.Instance.SetFilterEvent(7001, false);
                EventHandle.Instance.SetFilterEvent(7002, true);
                EventHandle.Instance.Invoke(7001, null);
                EventHandle.Instance.Invoke(7002, null);
                EventHandle.Instance.Invoke(7003, null);
                EventHandle.Instance.ClearFilterEvent();
                EventHandle.Instance.Invoke(7001, null);
            }
            finally
            {
                EventHandle.Instance.InvokeEvent -= handler;
            }
            // The order matches the Invoke calls, and delivery has happened by the time each
            // Invoke returns.
            Assert.Equal(new[] { 7002, 7003, 7001 }, received);
        }

        [Fact]
        public void ConversionsApplyRatioFormatDefaultsAndVersionLayout()
        {
            // " 123 " is trimmed and multiplied by 0.1 to give 12.3; F1 keeps one decimal, and V
            // is appended. Null gives ---, and unparsable text gives defaultVal.
            Assert.Equal("12.3V", BaseDataConvert.ConvertData2String(" 123 ", 0.1f, "F1", "V"));
            Assert.Equal("---", BaseDataConvert.ConvertData2String(null));
            Assert.Equal("n/a", BaseDataConvert.ConvertData2String("abc", defaultVal: "n/a"));
            Assert.Equal(5.0, BaseDataConvert.ConvertData2Double("10", 0.5f));
            // 2.5 becomes 2 and 3.5 becomes 4, so halves go to the even neighbour.
            Assert.Equal(2, BaseDataConvert.ConvertData2Int("2.5"));
            Assert.Equal(4, BaseDataConvert.ConvertData2Int("3.5"));
            Assert.Equal(0, BaseDataConvert.ConvertData2Int("x"));
            // 300 is out of byte range and yields 0, while the out overload reports failure
            // through its result instead.
            Assert.Equal(0, BaseDataConvert.ConvertData2Byte("300"));
            byte b;
            Assert.True(BaseDataConvert.ConvertData2Byte("200", out b));
            Assert.Equal(200, b);
            Assert.False(BaseDataConvert.ConvertData2Byte(null, out b));
            // Five digits split as 1.02.03; fewer give major.minor with two minor digits, so 123
            // is 1.23 and 5 is 0.05.
            Assert.Equal("1.02.03", BaseDataConvert.ConvertData2SoftVersion(10203));
            Assert.Equal("1.23", BaseDataConvert.ConvertData2SoftVersion("123"));
            Assert.Equal("0.05", BaseDataConvert.ConvertData2SoftVersion(5));
        }

        [Fact]
        public void CrcVariantsGiveKnownValues()
        {
            // Modbus read request 01 03 00 00 00 0A travels with CRC bytes C5 CD.
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A };
            ushort crc;
            // Mode 100 yields the standard value even with 0x1234 passed as the initial value.
            Assert.True(CRCHelper.GetCRCSum(100, frame, frame.Length, 0x1234, out crc));
            Assert.Equal(0xCDC5, crc);
            // Mode 102 and CalculateCRC_485 with an initial value of 0 give the same 0x3254.
            CRCHelper.GetCRCSum(102, frame, frame.Length, 0x1234, out crc);
            Assert.Equal(0x3254, crc);
            CRCHelper.GetCRCSum(101, frame, frame.Length, 0x0200, out crc);
            Assert.Equal(0x3054, crc);
            CRCHelper.CalculateCRC_485(frame, frame.Length, 0, out crc);
            Assert.Equal(0x3254, crc);
            // Only the first nNumberOfBytes bytes are covered.
            CRCHelper.CalcStandardCRC(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xFF }, 6, out crc);
            Assert.Equal(0xCDC5, crc);
            CRCHelper.YmodemCRC16(Encoding.ASCII.GetBytes("123456789"), 9, out crc);
            // The expected YMODEM CRC for the ASCII digits 1 to 9.
            Assert.Equal(0x31C3, crc);
        }
    }
}
