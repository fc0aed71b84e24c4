/*
 * Links two pty endpoints with socat and runs DeviceSim.exe on the far one, so serial tests open
 * Port as an ordinary port. Tests can set registers or stop the device while it runs. Dispose
 * stops the device if it is still running, then kills socat.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A socat pty pair with the serial device stand-in on its far end; Port is the near end.
    /// </summary>
    sealed class SerialBench : IDisposable
    {
        private readonly Process m_Socat;
        private Process m_Device;
        private readonly string m_DevicePort;

        public string Port { get; private set; }

        public SerialBench(string deviceArgs)
        {
            string dir = TestEnv.NewTempDir();
            Port = Path.Combine(dir, "near");
            m_DevicePort = Path.Combine(dir, "far");
            // raw and echo=0 pass bytes through unchanged. The link paths sit in a fresh temp
            // folder.
            m_Socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Port, m_DevicePort)) { UseShellExecute = false });
            // The device is started only after both links exist. The wait's result is not checked.
            TestEnv.WaitFor(() => File.Exists(Port) && File.Exists(m_DevicePort), 5000);
            StartDevice(deviceArgs);
        }

        public void StartDevice(string deviceArgs)
        {
            m_Device = Process.Start(new ProcessStartInfo("mono", "DeviceSim.exe " + m_DevicePort + " " + deviceArgs)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = TestEnv.TestDir,
            });
            // Reading the first output line blocks until DeviceSim.exe prints it, so the bench is
            // returned only after the device has started.
            m_Device.StandardOutput.ReadLine();
        }

        /// <summary>Sets a register while the device runs.</summary>
        public void SetRegister(int address, int value)
        {
            // The "address=value" line has the same form as the register arguments given at start.
            m_Device.StandardInput.WriteLine("{0}={1}", address, value);
        }

        public void StopDevice()
        {
            m_Device.Kill();
            m_Device.WaitForExit();
        }

        public void Dispose()
        {
            // The HasExited check avoids a second StopDevice when a test has already stopped the
            // device.
            if (!m_Device.HasExited)
                StopDevice();
            m_Socat.Kill();
        }
    }
}
