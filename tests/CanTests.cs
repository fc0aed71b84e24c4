/*
 * xUnit tests for the CAN side. One runs the full component through a send and its decoded frames,
 * one opens the processor with good and bad settings, and one checks the rounded gradient drawing
 * helper. The last feeds hand-built frames to the protocol decoder to pin ID matching,
 * function-code filtering and section order. The component tests read SysConfig.conf and
 * DecodeMethods.cs, and the first waits with TestEnv.WaitFor instead of fixed sleeps.
 */
using DORDEVIO;
using DORDEVIO.Converter;
using OLP_CommBase.Util;
using SOLRAVO;
using SOLRAVO.Comm.Data;
using SOLRAVO.Comm.Events;
using SOLRAVO.Config;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Tests
{
    public class CanTests
    {
        [Fact]
        public void CanComponentSendsDecodesAndReportsFramesOnTheStandIn()
        {
            DALRALIX_CAN_Ctrl can = new DALRALIX_CAN_Ctrl();
            can._CommInterval = 20;
            List<RecvEventArgs> frames = new List<RecvEventArgs>();
            // Frames are added from the event and read by the assertions while the component runs,
            // so both sides lock the list.
            can._RecvEvent += e => { lock (frames) frames.Add(e); };
            can.Init();
            can.Start();
            try
            {
                Assert.True(can.CheckState());
                // Section "can_100" has the hexadecimal ID 0x100 (256).
                can.SendData(0x100, new byte[] { 0x01, 0x00, 0x04, 0xD2, 0x41 });
                // Waits up to 5000 ms for the first decoded value before checking the rest.
                Assert.True(TestEnv.WaitFor(() => can._DataSet["can_100"]["Temperature"] != null, 5000));
                // The section's own frame (10 00 ...) comes back every interval and sets nothing.
                Assert.True(TestEnv.WaitFor(() => { lock (frames) return frames.Count(f => f.Name == "256" && f.RecvData[0] == 0x10) > 2; }, 5000));
                // Bytes 3 and 4, 04 D2, read as a big-endian word give 0x04D2 = 1234; the last
                // byte, 0x41, is 65, which is 40 above the expected 25.
                Assert.Equal(1234m, can._DataSet["can_100"]["Speed"]);
                Assert.Equal(25m, can._DataSet["can_100"]["Temperature"]);
                lock (frames)
                    Assert.Contains(frames, f => f.Name == "256" && f.RecvData.SequenceEqual(new byte[] { 0x01, 0x00, 0x04, 0xD2, 0x41 }));
            }
            finally
            {
                // Stopping in finally stops the component even when an assertion fails, and the
                // state check after it shows that Stop took effect.
                can.Stop();
            }
            Assert.False(can.CheckState());
        }

        [Fact]
        public void AnOfferedBaudRateOpensTheCardAndBadSettingsLeaveItStopped()
        {
            Assert.Contains("250Kbps", new BaudRateListConverter().GetStandardValues(null).Cast<string>());
            // Among the numbers passed, only the third differs in the unknownDevice case: 0 here
            // and 3 there.
            CANDataProc proc = new CANDataProc("250Kbps", 4, 0, 0, 0, 1, "SysConfig.conf", "DecodeMethods.cs", 20);
            proc.Init(new Dictionary<string, Dictionary<string, object>>());
            proc.Start();
            Assert.True(proc.CheckState());
            proc.Stop();

            // A rate named 33Kbps leaves CheckState false after Start.
            CANDataProc unknownBaud = new CANDataProc("33Kbps", 4, 0, 0, 0, 1, "SysConfig.conf", "DecodeMethods.cs", 20);
            unknownBaud.Init(new Dictionary<string, Dictionary<string, object>>());
            unknownBaud.Start();
            Assert.False(unknownBaud.CheckState());

            CANDataProc unknownDevice = new CANDataProc("250Kbps", 4, 3, 0, 0, 1, "SysConfig.conf", "DecodeMethods.cs", 20);
            unknownDevice.Init(new Dictionary<string, Dictionary<string, object>>());
            unknownDevice.Start();
            Assert.False(unknownDevice.CheckState());
            unknownDevice.Stop();
        }

        [Fact]
        public void DrawFillsARoundedGradientShape()
        {
            using (Bitmap bitmap = new Bitmap(100, 60))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // With a corner radius of 30, pixel (1,1) lies outside the rounded outline and
                // keeps the white background; the fill runs from red at the top to blue at the
                // bottom.
                DORDEVIO.Util.CommUtils.Draw(new Rectangle(0, 0, 100, 60), g, 30, false, Color.Red, Color.Blue);
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                Color top = bitmap.GetPixel(50, 2), bottom = bitmap.GetPixel(50, 56);
                Assert.True(top.R > top.B && bottom.B > bottom.R);
            }
        }

        private static VCI_CAN_OBJ Frame(uint id, params byte[] data)
        {
            // DataLen follows the number of data bytes given.
            return new VCI_CAN_OBJ { ID = id, Data = data, DataLen = (byte)data.Length };
        }

        [Fact]
        public void CanDecodingMatchesHexIdsAndBothFunctionCodesAndStopsAtTheFirstMatchingSection()
        {
            Dictionary<string, CANCommDataUnit> config = SysConfigFile.ReadCan("SysConfig.conf");
            // Section "second" has the same ID text as can_100; its Raw stays null in every check,
            // since decoding stops at can_100.
            CANCommDataUnit second = new CANCommDataUnit(new CanSendParamSet { SectionName = "second", ID = "100" });
            second.RecvParamItems.Add(new CanRecvParamSet { PropName = "Raw", MethodName = "GetValue", OffSetAddr = 0, DataLen = 1 });
            config.Add("second", second);
            // An eight-digit ID checks that IDs wider than 11 bits are matched as well.
            CANCommDataUnit extended = new CANCommDataUnit(new CanSendParamSet { SectionName = "extended", ID = "18FF50E5" });
            extended.RecvParamItems.Add(new CanRecvParamSet { PropName = "Raw", MethodName = "GetValue", OffSetAddr = 0, DataLen = 1 });
            config.Add("extended", extended);
            Dictionary<string, Dictionary<string, object>> dataSet = new Dictionary<string, Dictionary<string, object>>();
            foreach (CANCommDataUnit unit in config.Values)
                SysConfigFile.FillDataSet(dataSet, unit.SendParamItem.SectionName, unit.RecvParamItems);
            CANProtocolDataProc proc = new CANProtocolDataProc(config, new CSScriptHelper("DecodeMethods.cs"));
            // The data set is filled for every section before InitDataSet hands it to the decoder.
            proc.InitDataSet(dataSet);

            // Speed and Temperature need 01 in the first byte and 00 in the second.
            VCI_CAN_OBJ frame = Frame(0x100, 0x02, 0x00, 0x00, 0x10, 0x30);
            proc.UnCode(ref frame);
            // Both frames fail the function codes: the first has 02 in byte 0, and the second has
            // 05 in byte 1.
            frame = Frame(0x100, 0x01, 0x05, 0x00, 0x10, 0x30);
            proc.UnCode(ref frame);
            Assert.Null(dataSet["can_100"]["Speed"]);
            Assert.Null(dataSet["can_100"]["Temperature"]);
            Assert.Null(dataSet["second"]["Raw"]);

            frame = Frame(0x100, 0x01, 0x00, 0x00, 0x10, 0x30);
            proc.UnCode(ref frame);
            // 00 10 in bytes 3 and 4 gives 16, and 0x30 = 48 gives the expected 8, again 40 below
            // the byte.
            Assert.Equal(16m, dataSet["can_100"]["Speed"]);
            Assert.Equal(8m, dataSet["can_100"]["Temperature"]);

            // With only one code set there is no filter; decimal 100 is another ID.
            config["can_100"].RecvParamItems[0].FuncCode2 = null;
            frame = Frame(0x100, 0x02, 0x05, 0x00, 0x20, 0x30);
            proc.UnCode(ref frame);
            Assert.Equal(32m, dataSet["can_100"]["Speed"]);
            // Decimal 100 is 0x64, not 0x100, so Speed keeps 32 instead of taking 0x40.
            frame = Frame(100, 0x01, 0x00, 0x00, 0x40, 0x30);
            proc.UnCode(ref frame);
            Assert.Equal(32m, dataSet["can_100"]["Speed"]);

            frame = Frame(0x18FF50E5, 0x07);
            proc.UnCode(ref frame);
            Assert.Equal(7m, dataSet["extended"]["Raw"]);
        }
    }
}
