/*
 * A command-line demo of the libraries. Main picks one routine by the first argument and returns
 * its exit code, or 1 for an unknown or missing command. The serial, real-time-log and upgrade
 * routines each open a polling serial component through StartSerial and stop it before returning.
 * The CAN routine drives its own component, and the rest call helpers once and print the results.
 * Arguments after the command are read by position without checks, so a missing one throws.
 */
using DORDEVIO;
using OLP_CommBase;
using OLP_CommBase.Base;
using OLP_CommBase.Util;
using OLP_CommTools.Comm;
using OLP_CommTools.Factory;
using OLP_CommTools.Interface;
using SOLRAVO.Comm.Events;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
                case "rtlog": return RealTimeLogDemo(args);
                case "upgrade": return UpgradeDemo(args);
                case "xls": return XlsDemo(args);
                case "cmd": return CmdDemo(args);
                case "script": return ScriptDemo(args);
                default:
                    Console.WriteLine("usage: Example.exe log [level] | base <hex bytes> | serial <port> [sync|async] [seconds]"
                        + " | can <hex id> <hex data> [baud rate] [device index] | panel"
                        + " | rtlog <port> <folder> <interval ms> <csv|xls|both> [seconds] [runs] | upgrade <port> <hex step>[=<hex reply>]|text:<step>[=<reply>] ..."
                        + " | xls <csv file> <xls file> | cmd <line> ... | script <program> <parameters>");
                    return 1;
            }
        }

        /// <summary>
        /// Reads pairs of hex digits after removing spaces. An odd last digit is dropped, so "01
        /// 0A3" gives 01 0A, and empty text gives an empty array; a non-hex pair throws
        /// FormatException.
        /// </summary>
        static byte[] Hex(string text)
        {
            text = text.Replace(" ", "");
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>Log lines at each level, filtered by RecordLevel, plus one named file.</summary>
        static int LogDemo(string[] args)
        {
            // An unknown level name makes Enum.Parse throw; with no name, every level from DEBUG
            // up is recorded.
            Log.RecordLevel = args.Length > 1 ? (LOGLEVEL)Enum.Parse(typeof(LOGLEVEL), args[1]) : LOGLEVEL.DEBUG;
            Log.Debug("debug line");
            Log.Info("info line");
            Log.Warning("warning line");
            Log.Error("error line");
            Log.SaveLog("example.txt", "saved to a named file");
            // Waits a little over a second before reporting, as the log test also does before
            // reading the files back.
            System.Threading.Thread.Sleep(1200);
            Console.WriteLine("written to " + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"));
            return 0;
        }

        /// <summary>CRC variants of a frame, a few conversions and one dispatched event.</summary>
        static int BaseDemo(string[] args)
        {
            // All remaining arguments are joined, so "01 03" and "0103" give the same frame.
            byte[] frame = Hex(string.Join("", args.Skip(1)));
            ushort crc;
            foreach (int mode in new[] { 100, 101, 102 })
            {
                // Each mode gets 0 as the initial value, and the returned flag is not checked
                // here.
                CRCHelper.GetCRCSum(mode, frame, frame.Length, 0, out crc);
                Console.WriteLine("CRC mode {0}: {1:X4}", mode, crc);
            }
            CRCHelper.YmodemCRC16(frame, frame.Length, out crc);
            Console.WriteLine("YMODEM CRC: {0:X4}", crc);
            // As the conversion tests show, the value is scaled by the ratio and formatted, so
            // 2305 prints as 230.5V, and 10203 prints as version 1.02.03.
            Console.WriteLine("ConvertData2String(2305, 0.1, F1, V) = {0}", BaseDataConvert.ConvertData2String(2305, 0.1f, "F1", "V"));
            Console.WriteLine("ConvertData2SoftVersion(10203) = {0}", BaseDataConvert.ConvertData2SoftVersion(10203));
            // Type 2 is set to false, which filters it out, so only the type 1 line reaches this
            // handler.
            EventHandle.Instance.InvokeEvent += (t, d) => Console.WriteLine("event {0}: {1}", t, d);
            EventHandle.Instance.SetFilterEvent(2, false);
            EventHandle.Instance.Invoke(1, "delivered");
            EventHandle.Instance.Invoke(2, "filtered out");
            return 0;
        }

        static void PrintDataSet(Dictionary<string, Dictionary<string, object>> dataSet)
        {
            // Values still null since FillDataSet are shown as (unset).
            foreach (var section in dataSet)
                Console.WriteLine("  {0}: {1}", section.Key, string.Join(", ", section.Value.Select(p => p.Key + "=" + (p.Value ?? "(unset)"))));
        }

        static void PrintReply(RecvEventArgs args)
        {
            Console.WriteLine("_RecvEvent {0}: {1}", args.Name, args.RecvData.ConvertBytesToString());
        }

        /// <summary>
        /// Every serial demo uses this fixed 9600-baud, standard-CRC setup with Init before Start;
        /// only the port and the sync or async mode vary.
        /// </summary>
        static DALRALIX_SerialPort_Ctrl StartSerial(string port, bool async = false)
        {
            DALRALIX_SerialPort_Ctrl serial = new DALRALIX_SerialPort_Ctrl();
            serial._PortName = port;
            serial._BaudRate = 9600;
            serial._CRCMode = DALRALIX_SerialPort_Ctrl.CRC_Mode.Standard;
            serial._CommMode = async ? DALRALIX_SerialPort_Ctrl.COMM_Mode.Asynchronous : DALRALIX_SerialPort_Ctrl.COMM_Mode.Synchronous;
            serial.Init();
            serial.Start();
            return serial;
        }

        /// <summary>Polls (or listens, async) on a serial port, then sends one manual frame.</summary>
        static int SerialDemo(string[] args)
        {
            // Only the exact word async selects asynchronous mode; anything else, or nothing,
            // stays synchronous.
            DALRALIX_SerialPort_Ctrl serial = StartSerial(args[1], args.Length > 2 && args[2] == "async");
            serial._RecvEvent += PrintReply;
            int seconds = args.Length > 3 ? int.Parse(args[3]) : 3;
            // Prints the counters and the data set once a second for the given seconds, 3 by
            // default.
            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                Console.WriteLine("CheckState={0} CommState={1} sent={2} received={3} errors={4}", serial.CheckState(), serial.GetCommState(),
                    serial.GetSendCount(), serial.GetRecvCount(), serial.GetErrorCount());
                PrintDataSet(serial._DataSet);
            }
            // Paused, so that no poll request shares the device's input with the manual frame.
            serial.Pause();
            Thread.Sleep(500);
            Console.WriteLine("manual send: ID 1, function 0x10, address 200, length 1, data 12 34");
            // Sends the fields printed above with a reply length of 0 and a 3000 ms timeout; a
            // reply reaches PrintReply through _RecvEvent.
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
            // The baud rate text and device index are optional and keep the component's defaults
            // when left out.
            if (args.Length > 3) can._BaudRate = args[3];
            if (args.Length > 4) can._DeviceIndex = uint.Parse(args[4]);
            can._CommInterval = 100;
            // The ID is read as hex, but received frames are named by the decimal ID, so an
            // argument of 100 is matched as "256" in the filter below.
            uint id = Convert.ToUInt32(args[1], 16);
            can._RecvEvent += e => { if (e.Name == id.ToString()) PrintReply(e); };
            can.Init();
            can.Start();
            Console.WriteLine("started, CheckState={0}", can.CheckState());
            // Without a data argument, an empty frame is sent.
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
            // Blocks until the window is closed.
            Application.Run(form);
            return 0;
        }

        /// <summary>Logs a few _DataSet columns to CSV, XLS or both while polling.</summary>
        static int RealTimeLogDemo(string[] args)
        {
            DALRALIX_SerialPort_Ctrl serial = StartSerial(args[1]);
            // Any type word other than xls or both gives CSV only.
            RealTimeFileType type = args[4] == "xls" ? RealTimeFileType.XLS : args[4] == "both" ? RealTimeFileType.CSVANDXLS : RealTimeFileType.CSV;
            IRealTimeDataSave saver = CommFactory.GetRTDataSaveInstance(serial, RealTimeDataType.COMM_LOWVOL, type);
            saver.Directorypath = args[2];
            saver.Interval = int.Parse(args[3]);
            saver.FileNamePrefix = "bench";
            // The Time column names no section or property and takes its text from the function
            // alone, which ignores its input.
            saver.AddDataItemProc("Time", func: v => DateTime.Now.ToString("HH:mm:ss.fff"));
            // Voltage is formatted with ratio 1 and F1, while Current below is added with no
            // conversion function.
            saver.AddDataItemProc("Voltage(V)", "reg_100", "Voltage", v => BaseDataConvert.ConvertData2String(v, 1, "F1"));
            saver.AddDataItemProc("Current(A)", "reg_100", "Current");
            // Current is written only while the device reports CommState true.
            saver.AddDataItemCheckFunc("Current(A)", "reg_0_1", "CommState", v => true.Equals(v));
            // Each run starts and stops the same saver; every run writes a file of its own.
            for (int run = args.Length > 6 ? int.Parse(args[6]) : 1; run > 0; run--)
            {
                saver.Start();
                Thread.Sleep(1000 * (args.Length > 5 ? int.Parse(args[5]) : 4));
                saver.Stop();
                // After each Stop, the loop waits 600 ms plus one interval before the next run or
                // before the files are listed.
                Thread.Sleep(600 + saver.Interval);
            }
            serial.Stop();
            // The pattern matches names that begin with the prefix and a space, subfolders
            // included.
            foreach (string file in Directory.GetFiles(saver.Directorypath, "bench *", SearchOption.AllDirectories))
                Console.WriteLine("{0}:\n{1}", file, File.ReadAllText(file));
            return 0;
        }

        /// <summary>Runs upgrade steps on the serial port with polling paused.</summary>
        static int UpgradeDemo(string[] args)
        {
            DALRALIX_SerialPort_Ctrl serial = StartSerial(args[1]);
            // Polling runs for half a second before Pause and stays paused while the steps run.
            Thread.Sleep(500);
            serial.Pause();
            ICommSysUpgrade upgrade = CommFactory.GetSysUpgradeInstance(serial);
            upgrade.BindingInvoke((percent, msg) => Console.WriteLine("{0,5:F1}% {1}", percent, msg));
            foreach (string step in args.Skip(2))
            {
                // A step is split at '='; with no '=', the expected reply is null. Example:
                // "0103=0105" sends 01 03 and expects 01 05, while "text:AT=OK" sends AT and
                // expects OK.
                string[] parts = step.Split('=');
                if (parts[0].StartsWith("text:"))
                    upgrade.AddDataItemProc(parts[0].Substring(5), parts.Length > 1 ? parts[1] : null, 3, 50, null, "text step");
                else
                    upgrade.AddDataItemProc(Hex(parts[0]), parts.Length > 1 ? Hex(parts[1]) : null, 3, 50, null, "step");
            }
            upgrade.Start();
            serial.Stop();
            return 0;
        }

        /// <summary>Turns a ';'-separated CSV file into the named tab-separated .xls.</summary>
        static int XlsDemo(string[] args)
        {
            bool ok = OLP_CommTools.Util.CommUtils.AppendExcelFileData(args[1], args[2]);
            // The output is read from the xls name derived from args[2], and only when the call
            // succeeded.
            string xls = Path.ChangeExtension(args[2], "xls");
            Console.WriteLine("{0}: {1}\n{2}", xls, ok, ok ? File.ReadAllText(xls) : "");
            return ok ? 0 : 1;
        }

        static int CmdDemo(string[] args)
        {
            string output;
            // Each argument after cmd is passed as one command line; the result is not checked, so
            // the exit code is always 0.
            OLP_CommTools.Util.CommUtils.ExecCmd(args.Skip(1).ToArray(), out output);
            Console.Write(output);
            return 0;
        }

        /// <summary>Starts a program through OLP_CommBase.dll's script (Config/ExtendMethods.cs).</summary>
        static int ScriptDemo(string[] args)
        {
            string msg;
            // A missing parameter argument is passed as an empty string.
            bool ok = new OLP_CommTools.Util.CommUtils().GetScriptInstance(args[1], args.Length > 2 ? args[2] : "", out msg);
            Console.WriteLine("{0}: {1}", ok, msg);
            return ok ? 0 : 1;
        }
    }
}
