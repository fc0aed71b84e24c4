using OLP_CommBase;
using OLP_CommBase.Base;
using OLP_CommBase.Util;
using System;
using System.Linq;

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
                default:
                    Console.WriteLine("usage: Example.exe log [level] | base <hex bytes>");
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
    }
}
