/*
 * Tests the communication tools built on DALRALIX_SerialPort_Ctrl: the real-time data saver, the
 * CSV/XLS line writers, the step-by-step upgrade runner, and the CommUtils export and command
 * helpers. Serial tests start a SerialBench and get a running control from StartSerial. They wait
 * until values reach _DataSet, and each one stops the control before the bench is disposed. File
 * tests work in fresh temp folders. They poll the output with TestEnv.WaitFor, because the writers
 * put lines on disk in the background rather than when AddDataToFile returns.
 */
using DORDEVIO;
using OLP_CommBase.Base;
using OLP_CommBase.Interface;
using OLP_CommTools.Comm;
using OLP_CommTools.Factory;
using OLP_CommTools.Interface;
using OLP_CommTools.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class CommToolsTests
    {
        /// <summary>
        /// Init has to come before Start. The control is returned already started, at 9600 baud
        /// with standard CRC, on the bench's near port.
        /// </summary>
        static DALRALIX_SerialPort_Ctrl StartSerial(string port)
        {
            DALRALIX_SerialPort_Ctrl serial = new DALRALIX_SerialPort_Ctrl();
            serial._PortName = port;
            serial._BaudRate = 9600;
            serial._CRCMode = DALRALIX_SerialPort_Ctrl.CRC_Mode.Standard;
            serial.Init();
            serial.Start();
            return serial;
        }

        [Fact]
        public void RealTimeLoggingWritesOneHeaderAndARowPerIntervalInEachRun()
        {
            // The asserts at the end expect register 102's 2305 to read as Voltage 230.5, and
            // register 103's 150 to read as Current 1.5.
            using (SerialBench bench = new SerialBench("101=100 102=2305 103=150"))
            {
                DALRALIX_SerialPort_Ctrl serial = StartSerial(bench.Port);
                // The logs go to a shared folder outside the temp folders, so a unique prefix lets
                // the search at the end find only this run's files.
                string prefix = "unit-" + Guid.NewGuid().ToString("N"), emptyDir = TestEnv.NewTempDir();
                try
                {
                    // The saver waits here for the first decoded Voltage, so every row it writes
                    // can be checked as 230.5.
                    Assert.True(TestEnv.WaitFor(() => serial._DataSet["reg_100"]["Voltage"] != null, 10000));
                    IRealTimeDataSave saver = CommFactory.GetRTDataSaveInstance(serial);
                    // No Directorypath: the files go under the parent of the program's folder.
                    saver.Interval = 100;
                    saver.FileNamePrefix = "configured";
                    // The test expects this item's result, not FileNamePrefix, to name the files.
                    // The item adds no column: the header holds only Voltage, Current and Raw.
                    saver.AddDataItemProc("FILENAME_PREFIX", func: v => prefix);
                    // The converter formats with "F1", so the decoded 230.5 is written as "230.5".
                    saver.AddDataItemProc("Voltage", "reg_100", "Voltage", v => BaseDataConvert.ConvertData2String(v, 1, "F1"));
                    // CommState reads False (register 0 is 0), so Current's cells stay empty.
                    saver.AddDataItemCheckFunc("Current", "reg_0_1", "CommState", v => true.Equals(v));
                    saver.AddDataItemProc("Current", "reg_100", "Current");
                    // Raw reads the same property as Current but has no check and no converter, so
                    // its cells hold the decoded 1.5 as it stands.
                    saver.AddDataItemProc("Raw", "reg_100", "Current");
                    // A saver started before any item is added still runs and makes its file.
                    IRealTimeDataSave empty = CommFactory.GetRTDataSaveInstance(serial);
                    empty.Directorypath = emptyDir;
                    empty.Start();
                    // The second run starts right after the first one stops.
                    for (int run = 0; run < 2; run++)
                    {
                        saver.Start();
                        // A 2500 ms run at a 100 ms interval bounds the row count checked below.
                        Thread.Sleep(2500);
                        saver.Stop();
                    }
                    empty.Stop();
                }
                finally
                {
                    serial.Stop();
                }

                // AllDirectories lets the saver's file sit in a subfolder of emptyDir. Only its
                // count is checked.
                Assert.Single(Directory.GetFiles(emptyDir, "*.csv", SearchOption.AllDirectories));
                // Without TrimEnd, GetParent of a path ending in '/' gives back that same folder,
                // not its parent.
                string dir = Path.Combine(Directory.GetParent(TestEnv.TestDir.TrimEnd('/')).FullName, "OLP-FES-DATA-LOGS");
                // The space after the prefix means only names that begin with this prefix and then
                // a space are counted.
                string[] files = Directory.GetFiles(dir, prefix + " *");
                Assert.Equal(2, files.Length);
                foreach (string file in files)
                {
                    Assert.EndsWith(".csv", file);
                    string[] lines = File.ReadAllLines(file);
                    Assert.Equal("Voltage;Current;Raw;", lines[0]);
                    // One header, then at most one row per interval once the first second has passed.
                    Assert.True(lines.Length >= 4 && lines.Length <= 17, string.Join("|", lines));
                    // The double semicolon is Current's empty cell, which sits between Voltage and
                    // Raw.
                    Assert.All(lines.Skip(1), line => Assert.Equal("230.5;;1.5;", line));
                }
            }
        }

        [Fact]
        public void XlsWriterWritesTheHeaderOnlyOncePerFile()
        {
            // The writer derives the .xls path from the given path by swapping its extension, so
            // the test checks that name.
            string file = Path.Combine(TestEnv.NewTempDir(), "log.csv"), xls = Path.ChangeExtension(file, "xls");
            // Each row gets a new writer that sends the header "A;B;" first. The final assert
            // expects a single header, so the header line sent to an .xls that already exists is
            // not written again.
            foreach (string row in new[] { "1;2;", "3;4;" })
            {
                ICommWriteFile<string> writer = CommFactory.GetRTDataWriterInstance(RealTimeFileType.XLS);
                writer.Start();
                writer.AddDataToFile(file, "A;B;");
                writer.AddDataToFile(file, row);
                // In the .xls, each semicolon becomes a tab, so the wait looks for the tab form of
                // the row.
                Assert.True(TestEnv.WaitFor(() => File.Exists(xls) && File.ReadAllText(xls).Contains(row.Replace(';', '\t')), 5000));
                writer.Stop();
            }
            // The XLS type writes no .csv at the given path.
            Assert.False(File.Exists(file));
            Assert.Equal(new[] { "A\tB\t", "1\t2\t", "3\t4\t" }, File.ReadAllLines(xls));
        }

        [Fact]
        public void LinesAddedFromManyThreadsAtOnceAreAllWritten()
        {
            string file = Path.Combine(TestEnv.NewTempDir(), "threads.csv");
            // CSVANDXLS writes the .csv as well, and the line count below reads that file.
            ICommWriteFile<string> writer = CommFactory.GetRTDataWriterInstance(RealTimeFileType.CSVANDXLS);
            writer.Start();
            // Eight threads add 15000 lines each, pausing every ten lines, over several writer passes.
            Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                for (int i = 1; i <= 15000; i++)
                {
                    // Each Select call builds its own lambda, so every thread has its own t, and
                    // lines look like "3;42;".
                    writer.AddDataToFile(file, t + ";" + i + ";");
                    if (i % 10 == 0)
                        Thread.Sleep(1);
                }
            })).ToArray();
            foreach (Thread thread in threads)
                thread.Start();
            foreach (Thread thread in threads)
                thread.Join();
            Func<int> count = () => File.Exists(file) ? File.ReadAllLines(file).Length : 0;
            // 8 threads times 15000 lines gives 120000. Exact equality means no line was lost or
            // written twice.
            Assert.True(TestEnv.WaitFor(() => count() == 120000, 5000), count() + " of 120000 lines");
            writer.Stop();
        }

        [Fact]
        public void EachFileGetsItsOwnHeaderAndRows()
        {
            string dir = TestEnv.NewTempDir();
            // Both types produce an .xls, so the per-file header rule is checked for each.
            foreach (RealTimeFileType type in new[] { RealTimeFileType.XLS, RealTimeFileType.CSVANDXLS })
            {
                string a = Path.Combine(dir, type + "-a.csv"), b = Path.Combine(dir, type + "-b.csv");
                ICommWriteFile<string> writer = CommFactory.GetRTDataWriterInstance(type);
                writer.Start();
                // The first line added for each path becomes that file's header. The adds to a and
                // b are interleaved, and each file's rows must stay apart.
                writer.AddDataToFile(a, "A;");
                writer.AddDataToFile(b, "B1;B2;");
                writer.AddDataToFile(a, "1;");
                writer.AddDataToFile(b, "2;3;");
                Assert.True(TestEnv.WaitFor(() => new[] { a, b }.All(f => File.Exists(Path.ChangeExtension(f, "xls"))
                    && File.ReadAllLines(Path.ChangeExtension(f, "xls")).Length == 2), 5000));
                writer.Stop();
                Assert.Equal(new[] { "A\t", "1\t" }, File.ReadAllLines(Path.ChangeExtension(a, "xls")));
                Assert.Equal(new[] { "B1\tB2\t", "2\t3\t" }, File.ReadAllLines(Path.ChangeExtension(b, "xls")));
            }
            // Only the CSVANDXLS run wrote a .csv, and it keeps the semicolon form.
            Assert.Equal(new[] { "B1;B2;", "2;3;" }, File.ReadAllLines(Path.Combine(dir, "CSVANDXLS-b.csv")));
        }

        [Fact]
        public void UpgradeStepsReportProgressAndSucceedWhenTheDeviceAnswers()
        {
            using (SerialBench bench = new SerialBench(""))
            {
                DALRALIX_SerialPort_Ctrl serial = StartSerial(bench.Port);
                // The control is paused before the upgrade runs on it. The empty bench argument
                // sets no registers.
                serial.Pause();
                List<string> messages = new List<string>();
                ICommSysUpgrade upgrade = CommFactory.GetSysUpgradeInstance(serial);
                // Each progress report becomes "percent message", with the percent rounded to
                // whole numbers by {0:F0}.
                upgrade.BindingInvoke((percent, msg) => messages.Add(string.Format("{0:F0} {1}", percent, msg)));
                // Each step's expected reply equals the bytes sent, so a step passes when the
                // device answers with what it received.
                upgrade.AddDataItemProc(new byte[] { 0xAA, 0x01 }, new byte[] { 0xAA, 0x01 }, 3, 50, null, "erase");
                upgrade.AddDataItemProc(new byte[] { 0xAA, 0x02 }, new byte[] { 0xAA, 0x02 }, 3, 50, null, "write");
                // Start returns only after all steps have run, since the messages are read right
                // after it.
                upgrade.Start();
                serial.Stop();

                Assert.Equal("0 Start upgrade...", messages.First());
                // With two steps, the first step's send reports 50 and the second step's reply
                // reports 100. Bytes print in hex without padding, so 0x01 shows as 1.
                Assert.Contains("50 Send --> erase( AA 1 )", messages);
                Assert.Contains("100 Recv --> write( AA 2 )", messages);
                Assert.Equal("100 Upgrade successfully.", messages.Last());
            }
        }

        [Fact]
        public void UpgradeStepRules()
        {
            using (SerialBench bench = new SerialBench(""))
            {
                DALRALIX_SerialPort_Ctrl serial = StartSerial(bench.Port);
                serial.Pause();
                // run builds a new upgrade for each case on the same paused control and returns
                // the last message, which is the final verdict.
                Func<Action<ICommSysUpgrade>, string> run = add =>
                {
                    string last = null;
                    ICommSysUpgrade upgrade = CommFactory.GetSysUpgradeInstance(serial);
                    upgrade.BindingInvoke((percent, msg) => last = msg);
                    add(upgrade);
                    upgrade.Start();
                    return last;
                };
                try
                {
                    // The expected reply is a prefix of what comes back.
                    Assert.Equal("Upgrade successfully.", run(u => u.AddDataItemProc(new byte[] { 1, 2, 3 }, new byte[] { 1, 2 }, 3, 50)));
                    // The expected bytes {1, 9} do not match the start of the reply {1, 2, 3}, so
                    // the step fails.
                    Assert.Equal("Upgrade failed.", run(u => u.AddDataItemProc(new byte[] { 1, 2, 3 }, new byte[] { 1, 9 }, 2, 50)));
                    // A step without expected bytes passes on any reply, unless its check says no.
                    Assert.Equal("Upgrade successfully.", run(u => u.AddDataItemProc(new byte[] { 4, 5 }, (ushort)2, 3, 50)));
                    // The check sees a reply that starts with 4, so r[0] == 9 is false and the
                    // step fails.
                    Assert.Equal("Upgrade failed.", run(u => u.AddDataItemProc(new byte[] { 4, 5 }, (ushort)2, 3, 50, r => r[0] == 9)));
                    Assert.Equal("Upgrade successfully.", run(u => u.AddDataItemProc("AT+VER")));
                    // An upgrade with no steps reports this message instead of running.
                    Assert.Equal("Upgrade parameter is empty.", run(u => { }));
                }
                finally
                {
                    serial.Stop();
                }
            }
        }

        [Fact]
        public void CsvFileIsExportedAsTabSeparatedXls()
        {
            string dir = TestEnv.NewTempDir();
            string csv = Path.Combine(dir, "data.csv"), xls = Path.Combine(dir, "out.xls");
            // The source is separated by semicolons with a trailing one. Each semicolon becomes a
            // tab in the .xls.
            File.WriteAllText(csv, "A;B;\r\n1;2;\r\n3;4;\r\n");
            Assert.True(CommUtils.AppendExcelFileData(csv, xls));
            Assert.Equal(new[] { "A\tB\t", "1\t2\t", "3\t4\t" }, File.ReadAllLines(xls));

            // Appending to an existing .xls adds rows only.
            Assert.True(CommUtils.AppendExcelFileData(csv, xls));
            // 3 lines plus 2 appended data rows gives 5, so the header is not written again.
            Assert.Equal(5, File.ReadAllLines(xls).Length);
            // A missing source file makes the call return false.
            Assert.False(CommUtils.AppendExcelFileData(csv + ".missing", xls));

            // Without append, an existing .xls is written anew, header first.
            DataTable table = new DataTable();
            table.Columns.Add("C");
            table.Rows.Add("5");
            // ExportExcelFile replaces the file's contents, so the earlier 5 lines are gone.
            Assert.True(CommUtils.ExportExcelFile(table, xls));
            Assert.Equal(new[] { "C\t", "5\t" }, File.ReadAllLines(xls));
        }

        [Fact]
        public void ExecCmdReturnsTheOutputAndScriptInstanceStartsAProgram()
        {
            // The stubs folder goes ahead of the rest of PATH, so its programs are found first.
            Environment.SetEnvironmentVariable("PATH", TestEnv.StubsDir + ":" + Environment.GetEnvironmentVariable("PATH"));
            string output;
            CommUtils.ExecCmd(new[] { "echo first", "echo second" }, out output);
            // The output of each command is kept in order, each ending with a newline.
            Assert.Equal("first\nsecond\n", output);
            CommUtils.ExecCmd(null, out output);
            // A null command list gives this message in output rather than running anything.
            Assert.Equal("Parameter is empty.", output);

            string marker = Path.Combine(TestEnv.NewTempDir(), "started");
            string msg;
            // The program named "touch" gets the marker path as its argument. The test only waits
            // for that file to appear.
            new CommUtils().GetScriptInstance("touch", marker, out msg);
            Assert.True(TestEnv.WaitFor(() => File.Exists(marker), 5000));
        }
    }
}
