using DORDEVIO;
using OLP_CommBase;
using OLP_CommBase.Base;
using OLP_CommBase.Util;
using SOLRAVO.Comm.Events;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// The README's example: one command per library job.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "log": return LogDemo(args);
                case "base": return BaseDemo(args);
                case "serial": return SerialDemo(args);
                case "can": return CanDemo(args);
                case "panel": return PanelDemo();
                default:
                    Console.WriteLine("usage: Example.exe log [level] | base <hex bytes> | serial <port> [sync|async] [seconds]"
                        + " | can <id> <hex data> [baud rate] [device index] | panel");
                    return 1;
            }
        }

        static byte[] Hex(string text)
        {
            text = text.Replace(" ", "");
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>Log lines at each level, filtered by RecordLevel, plus one named file.</summary>
        static int LogDemo(string[] args)
        {
            Log.RecordLevel = args.Length > 1 ? (LOGLEVEL)Enum.Parse(typeof(LOGLEVEL), args[1]) : LOGLEVEL.DEBUG;
            Log.Debug("debug line");
            Log.Info("info line");
            Log.Warning("warning line");
            Log.Error("error line");
            Log.SaveLog("example.txt", "saved to a named file");
            System.Threading.Thread.Sleep(1200);
            Console.WriteLine("written to " + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"));
            return 0;
        }

        /// <summary>CRC variants of a frame, a few conversions and one dispatched event.</summary>
        static int BaseDemo(string[] args)
        {
            byte[] frame = Hex(string.Join("", args.Skip(1)));
            ushort crc;
            foreach (int mode in new[] { 100, 101, 102 })
            {
                CRCHelper.GetCRCSum(mode, frame, frame.Length, 0, out crc);
                Console.WriteLine("CRC mode {0}: {1:X4}", mode, crc);
            }
            CRCHelper.YmodemCRC16(frame, frame.Length, out crc);
            Console.WriteLine("YMODEM CRC: {0:X4}", crc);
            Console.WriteLine("ConvertData2String(2305, 0.1, F1, V) = {0}", BaseDataConvert.ConvertData2String(2305, 0.1f, "F1", "V"));
            Console.WriteLine("ConvertData2SoftVersion(10203) = {0}", BaseDataConvert.ConvertData2SoftVersion(10203));
            EventHandle.Instance.InvokeEvent += (t, d) => Console.WriteLine("event {0}: {1}", t, d);
            EventHandle.Instance.SetFilterEvent(2, false);
            EventHandle.Instance.Invoke(1, "delivered");
            EventHandle.Instance.Invoke(2, "filtered out");
            return 0;
        }

        static void PrintDataSet(Dictionary<string, Dictionary<string, object>> dataSet)
        {
            foreach (var section in dataSet)
                Console.WriteLine("  {0}: {1}", section.Key, string.Join(", ", section.Value.Select(p => p.Key + "=" + (p.Value ?? "(unset)"))));
        }

        static void PrintReply(RecvEventArgs args)
        {
            Console.WriteLine("_RecvEvent {0}: {1}", args.Name, args.RecvData.ConvertBytesToString());
        }

        /// <summary>Polls (or listens, async) on a serial port, then sends one manual frame.</summary>
        static int SerialDemo(string[] args)
        {
            DALRALIX_SerialPort_Ctrl serial = new DALRALIX_SerialPort_Ctrl();
            serial._PortName = args[1];
            serial._BaudRate = 9600;
            serial._CRCMode = DALRALIX_SerialPort_Ctrl.CRC_Mode.Standard;
            serial._CommMode = args.Length > 2 && args[2] == "async" ? DALRALIX_SerialPort_Ctrl.COMM_Mode.Asynchronous : DALRALIX_SerialPort_Ctrl.COMM_Mode.Synchronous;
            serial._RecvEvent += PrintReply;
            serial.Init();
            serial.Start();
            int seconds = args.Length > 3 ? int.Parse(args[3]) : 3;
            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                Console.WriteLine("CheckState={0} CommState={1} sent={2} received={3} errors={4}", serial.CheckState(), serial.GetCommState(),
                    serial.GetSendCount(), serial.GetRecvCount(), serial.GetErrorCount());
                PrintDataSet(serial._DataSet);
            }
            Console.WriteLine("manual send: ID 1, function 0x10, address 200, length 1, data 12 34");
            serial.SendData(1, 0x10, 200, 1, new byte[] { 0x12, 0x34 }, "manual", 0, 3000);
            Thread.Sleep(1000);
            serial.Stop();
            Console.WriteLine("stopped, CheckState={0}", serial.CheckState());
            return 0;
        }

        /// <summary>Starts the CAN component on the ControlCAN stand-in and sends one frame.</summary>
        static int CanDemo(string[] args)
        {
            DALRALIX_CAN_Ctrl can = new DALRALIX_CAN_Ctrl();
            if (args.Length > 3) can._BaudRate = args[3];
            if (args.Length > 4) can._DeviceIndex = uint.Parse(args[4]);
            can._CommInterval = 100;
            uint id = uint.Parse(args[1]);
            can._RecvEvent += e => { if (e.Name == id.ToString()) PrintReply(e); };
            can.Init();
            can.Start();
            Console.WriteLine("started, CheckState={0}", can.CheckState());
            can.SendData(id, Hex(args.Length > 2 ? args[2] : ""));
            Thread.Sleep(500);
            PrintDataSet(can._DataSet);
            can.Stop();
            Console.WriteLine("stopped, CheckState={0}", can.CheckState());
            return 0;
        }

        /// <summary>A window with one DALRALIX_Panel.</summary>
        static int PanelDemo()
        {
            Form form = new Form { Text = "DALRALIX_Panel", ClientSize = new Size(360, 220), BackColor = Color.White };
            form.Controls.Add(new DALRALIX_Panel { Location = new Point(30, 30), Size = new Size(300, 160), StartColor = Color.LightSkyBlue,
                EndColor = Color.Navy, BorderColor = Color.DarkOrange, BorderSize = 3, Radious = 40 });
            Application.Run(form);
            return 0;
        }
    }
}
