// Stand-in for a serial device (not part of the product): answers read requests from its
// registers on the far end of a socat pty pair.
//   mono DeviceSim.exe <port> [address=value ...] [--push=start,count]
// An 8-byte frame whose last two bytes are the standard CRC of the first six is a read request
// (id, function, start address, register count) and gets
// [id, function, 2 x count, the registers from the start address as big-endian words, CRC].
// Registers not given read 0; lines "address=value" on standard input change them while it runs.
// Any other frame is echoed back unchanged. With --push it also sends the reply for
// (id 1, function 3, start, count) unasked every second.
using OLP_CommBase.Util;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace DeviceSim
{
    static class Program
    {
        static readonly Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();

        static readonly object WriteLock = new object();

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: DeviceSim.exe <port> [address=value ...] [--push=start,count]");
                return 1;
            }
            int[] push = null;
            foreach (string arg in args.Skip(1))
            {
                if (arg.StartsWith("--push="))
                    push = arg.Substring(7).Split(',').Select(int.Parse).ToArray();
                else
                    SetRegister(arg);
            }

            SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("device on {0}", args[0]);
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) SetRegister(line); }) { IsBackground = true }.Start();
            if (push != null)
            {
                new Thread(() =>
                {
                    while (true)
                    {
                        Thread.Sleep(1000);
                        Send(port, ReadReply(1, 3, push[0], push[1]));
                    }
                }) { IsBackground = true }.Start();
            }

            int last = 0;
            while (true)
            {
                Thread.Sleep(5);
                int count = port.BytesToRead;
                if (count == 0 || count != last)
                {
                    last = count;
                    continue;
                }
                last = 0;
                byte[] frame = new byte[count];
                port.Read(frame, 0, count);
                ushort crc = 0;
                bool isRead = frame.Length == 8 && CRCHelper.CalcStandardCRC(frame, 6, out crc)
                    && frame[6] == (crc & 0xFF) && frame[7] == crc >> 8;
                Send(port, isRead ? ReadReply(frame[0], frame[1], frame[2] << 8 | frame[3], frame[4] << 8 | frame[5]) : frame);
            }
        }

        static void SetRegister(string text)
        {
            string[] parts = text.Split('=');
            if (parts.Length == 2)
            {
                lock (Registers)
                    Registers[int.Parse(parts[0].Trim())] = (ushort)int.Parse(parts[1].Trim());
            }
        }

        static byte[] ReadReply(byte id, byte function, int start, int count)
        {
            List<byte> reply = new List<byte> { id, function, (byte)(2 * count) };
            lock (Registers)
            {
                for (int address = start; address < start + count; address++)
                {
                    ushort value;
                    Registers.TryGetValue(address, out value);
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }
            }
            ushort crc;
            CRCHelper.CalcStandardCRC(reply.ToArray(), reply.Count, out crc);
            reply.Add((byte)(crc & 0xFF));
            reply.Add((byte)(crc >> 8));
            return reply.ToArray();
        }

        static void Send(SerialPort port, byte[] data)
        {
            lock (WriteLock)
                port.Write(data, 0, data.Length);
            Console.WriteLine("sent {0}", data.ConvertBytesToString());
        }
    }
}
