/*
 * Drives DALRALIX_SerialPort_Ctrl against a SerialBench in both communication modes. It covers
 * polling that fills _DataSet, manual sends answered through _RecvEvent, Init and Dispose while
 * running, frames pushed by the device, and a silent device. Most tests stop the control in a
 * finally so the port closes before the bench is disposed. Values are checked with
 * TestEnv.WaitFor, because they change on the control's own thread.
 */
using DORDEVIO;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace Tests
{
    public class SerialTests
    {
        /// <summary>
        /// The control is set up and Init'd but not started, so a test can send by hand without
        /// polling. Synchronous is the default mode.
        /// </summary>
        static DALRALIX_SerialPort_Ctrl NewSerial(string port, DALRALIX_SerialPort_Ctrl.COMM_Mode mode = DALRALIX_SerialPort_Ctrl.COMM_Mode.Synchronous)
        {
            DALRALIX_SerialPort_Ctrl serial = new DALRALIX_SerialPort_Ctrl();
            serial._PortName = port;
            serial._BaudRate = 9600;
            serial._CRCMode = DALRALIX_SerialPort_Ctrl.CRC_Mode.Standard;
            serial._CommMode = mode;
            serial.Init();
            return serial;
        }

        /// <summary>
        /// Reads one decoded property. It is null until a reply for that section has been decoded.
        /// </summary>
        static object Value(DALRALIX_SerialPort_Ctrl serial, string section, string prop)
        {
            return serial._DataSet[section][prop];
        }

        [Fact]
        public void PollingDecodesTheDeviceRegistersIntoTheDataSet()
        {
            // The asserts below read register 0 = 1 as CommState true, and 102 = 2305 as Voltage
            // 230.5.
            using (SerialBench bench = new SerialBench("0=1 101=100 102=2305 103=150"))
            {
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port);
                Assert.Null(Value(serial, "reg_100", "Voltage"));
                serial.Start();
                try
                {
                    // Comparing formatted text matches whichever numeric type the decoder stores.
                    Assert.True(TestEnv.WaitFor(() => "230.5".Equals(string.Format("{0}", Value(serial, "reg_100", "Voltage"))), 10000));
                    Assert.Equal(1.5m, Value(serial, "reg_100", "Current"));
                    Assert.Equal(true, Value(serial, "reg_0_1", "CommState"));
                    Assert.Equal(0m, Value(serial, "reg_CheckNum", "DeviceID"));
                    Assert.True(serial.CheckState());
                    Assert.True(serial.GetCommState());
                    Assert.True(serial.GetSendCount() > 2 && serial.GetRecvCount() > 2);

                    // The register is changed while polling runs. The new 2200 must show up as
                    // "220.0".
                    bench.SetRegister(102, 2200);
                    Assert.True(TestEnv.WaitFor(() => "220.0".Equals(string.Format("{0}", Value(serial, "reg_100", "Voltage"))), 10000));

                    // After Pause and Start one thread polls, no faster than before.
                    int sent = serial.GetSendCount();
                    Thread.Sleep(2000);
                    int onePoller = serial.GetSendCount() - sent;
                    for (int i = 0; i < 3; i++)
                    {
                        serial.Pause();
                        serial.Start();
                    }
                    sent = serial.GetSendCount();
                    Thread.Sleep(2000);
                    // If one poller sends N requests in 2 s, three Pause/Start cycles must leave
                    // fewer than 1.5 N in the next 2 s.
                    Assert.True(serial.GetSendCount() - sent < onePoller * 1.5, (serial.GetSendCount() - sent) + " sent, one poller sent " + onePoller);
                }
                finally
                {
                    serial.Stop();
                }
                // After Stop, CheckState reports false.
                Assert.False(serial.CheckState());
            }
        }

        [Fact]
        public void ManualSendGetsItsReplyThroughRecvEventWithoutPolling()
        {
            using (SerialBench bench = new SerialBench(""))
            {
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port);
                List<RecvEventArgs> replies = new List<RecvEventArgs>();
                serial._RecvEvent += replies.Add;
                try
                {
                    // The name given to SendData comes back as the event's Name. The reply bytes
                    // equal the bytes sent.
                    serial.SendData(new byte[] { 0xAA, 0x55, 0x01 }, "raw");
                    Assert.True(TestEnv.WaitFor(() => replies.Count == 1, 5000));
                    Assert.Equal("raw", replies[0].Name);
                    Assert.Equal(new byte[] { 0xAA, 0x55, 0x01 }, replies[0].RecvData);

                    // ID, a one-byte function, address and length as big-endian words, data, CRC low byte first.
                    serial.SendData(1, 0x10, 200, 1, new byte[] { 0x12, 0x34 }, "framed");
                    Assert.True(TestEnv.WaitFor(() => replies.Count == 2, 5000));
                    // Device id 1, function 0x10, address 200 as 00 C8, length 1, the two data
                    // bytes, then the CRC over the first 8 bytes.
                    byte[] expected = { 0x01, 0x10, 0x00, 0xC8, 0x00, 0x01, 0x12, 0x34, 0, 0 };
                    ushort crc;
                    CRCHelper.CalcStandardCRC(expected, 8, out crc);
                    expected[8] = (byte)crc;
                    expected[9] = (byte)(crc >> 8);
                    Assert.Equal(expected, replies[1].RecvData);

                    // After DisableEvent, a reply raises no event, so the count stays at 2.
                    serial.DisableEvent();
                    serial.SendData(new byte[] { 0x01 }, "after disable");
                    Thread.Sleep(500);
                    Assert.Equal(2, replies.Count);
                }
                finally
                {
                    serial.Stop();
                }
            }
        }

        [Fact]
        public void ManualSendWhilePollingWakesThePollLoop()
        {
            using (SerialBench bench = new SerialBench("102=2305"))
            {
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port);
                List<RecvEventArgs> replies = new List<RecvEventArgs>();
                serial._RecvEvent += replies.Add;
                serial.Start();
                try
                {
                    Assert.True(TestEnv.WaitFor(() => Value(serial, "reg_100", "Voltage") != null, 10000));
                    // A manual send comes during polling. After its reply, polling must still pick
                    // up the new value 1000 as "100.0".
                    serial.SendData(new byte[] { 0xAA, 0x55, 0x01 }, "raw");
                    Assert.True(TestEnv.WaitFor(() => replies.Count > 0, 5000));
                    bench.SetRegister(102, 1000);
                    Assert.True(TestEnv.WaitFor(() => "100.0".Equals(string.Format("{0}", Value(serial, "reg_100", "Voltage"))), 10000));
                }
                finally
                {
                    serial.Stop();
                }
            }
        }

        [Fact]
        public void InitAgainBeforeStopOrDisposeWithoutStopLeavesThePortClosed()
        {
            using (SerialBench bench = new SerialBench("102=2305"))
            {
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port);
                // This keeps the port object from before the second Init, to check that this first
                // port ends up closed.
                SerialPort port = serial.GetSerialPort();
                serial.Start();
                Assert.True(TestEnv.WaitFor(() => Value(serial, "reg_100", "Voltage") != null, 10000));
                // Init runs again while the control is running. The Stop that follows must still
                // close the first port.
                serial.Init();
                serial.Stop();
                Thread.Sleep(1000);
                Assert.False(port.IsOpen);

                serial.Init();
                port = serial.GetSerialPort();
                serial.Start();
                Assert.True(TestEnv.WaitFor(() => port.IsOpen, 5000));
                // Dispose without a Stop must close the port and end the running state.
                serial.Dispose();
                Assert.False(serial.CheckState());
                Thread.Sleep(1000);
                Assert.False(port.IsOpen);
            }
        }

        [Fact]
        public void AsynchronousModeDecodesPushedFramesAndEndsAManualSendAtItsTimeout()
        {
            // The device is given a push option. The test expects frames to arrive without any
            // request being sent.
            using (SerialBench bench = new SerialBench("101=100 102=1234 103=5 --push=100,4"))
            {
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port, DALRALIX_SerialPort_Ctrl.COMM_Mode.Asynchronous);
                List<RecvEventArgs> replies = new List<RecvEventArgs>();
                serial._RecvEvent += replies.Add;
                serial.Start();
                try
                {
                    Assert.True(TestEnv.WaitFor(() => "123.4".Equals(string.Format("{0}", Value(serial, "reg_100", "Voltage"))), 10000));
                    // In asynchronous mode, no poll requests go out, so the send count stays 0.
                    Assert.Equal(0, serial.GetSendCount());
                    // reg_0_1 is never asked for, so CommState stays unset.
                    Assert.Null(Value(serial, "reg_0_1", "CommState"));

                    // Nothing goes out, so no reply comes: the next pushed frame is decoded, not taken as the reply.
                    serial.SendData(new byte[0], "silent", 0, 200);
                    bench.SetRegister(102, 1000);
                    Assert.True(TestEnv.WaitFor(() => "100.0".Equals(string.Format("{0}", Value(serial, "reg_100", "Voltage"))), 10000));
                    // No reply event came, so the pushed frame after the send was not taken as the
                    // reply.
                    Assert.Empty(replies);
                }
                finally
                {
                    serial.Stop();
                }
            }
        }

        [Fact]
        public void AStoppedDeviceLeavesValuesUnsetAndCountsErrors()
        {
            using (SerialBench bench = new SerialBench(""))
            {
                // The device is stopped before the control starts, so no poll gets an answer.
                bench.StopDevice();
                DALRALIX_SerialPort_Ctrl serial = NewSerial(bench.Port);
                serial.Start();
                try
                {
                    // Each unanswered poll adds to the error count. Up to 15 s is allowed to reach
                    // 2.
                    Assert.True(TestEnv.WaitFor(() => serial.GetErrorCount() >= 2, 15000));
                    Assert.False(serial.GetCommState());
                    // CheckState stays true while the control runs, even though GetCommState
                    // reports the link down.
                    Assert.True(serial.CheckState());
                    Assert.Null(Value(serial, "reg_100", "Voltage"));
                    Assert.Null(Value(serial, "reg_CheckNum", "DeviceID"));
                }
                finally
                {
                    serial.Stop();
                }
            }
        }
    }
}
