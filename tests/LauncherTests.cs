using DalnoTia.Util;
using OLP_CommBase.Util;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        [Fact]
        public void DirectStartRunsTheLowSideProgramThroughTheScriptAndCloses()
        {
            string dir = TestEnv.NewTempDir();
            TestEnv.CopyDir(TestEnv.OutputOf("001_DalnoTia"), dir);
            string marker = Path.Combine(dir, "low started");
            string conf = Path.Combine(dir, "Config", "Config.conf");
            File.WriteAllText(conf, File.ReadAllText(conf).Replace("IsShow=true", "IsShow=false")
                .Replace("LowParameters=LowSideStarted.txt", "LowParameters=\"" + marker + "\""));

            Process app = Process.Start(new ProcessStartInfo("xvfb-run", "-a mono DalnoTia.exe") { WorkingDirectory = dir, UseShellExecute = false });
            Assert.True(app.WaitForExit(60000), "DalnoTia did not close");
            Assert.True(TestEnv.WaitFor(() => File.Exists(marker), 5000));
        }

        [Fact]
        public void ScriptHelperRunsAMethodAndGivesNullOnErrors()
        {
            string dir = TestEnv.NewTempDir();
            string script = Path.Combine(dir, "Calc.cs");
            File.WriteAllText(script, "public class Calc { public int Add(int a, int b) { return a + b; } public static string Name() { return \"calc\"; } }");
            CSScriptHelper helper = new CSScriptHelper(script);
            Assert.Equal(5, helper.Execute("Calc", "Add", 2, 3));
            Assert.Equal("calc", helper.Execute("Calc", "Name"));
            Assert.Null(helper.Execute("Calc", "Missing"));
            Assert.Null(helper.Execute("Other", "Add", 2, 3));
            Assert.Null(helper.Execute("Calc", "Add", "wrong", 3));

            File.WriteAllText(Path.Combine(dir, "Bad.cs"), "public class Bad { int }");
            Assert.Null(new CSScriptHelper(Path.Combine(dir, "Bad.cs")).Execute("Bad", "X"));
            Assert.Null(new CSScriptHelper(Path.Combine(dir, "None.cs")).Execute("Calc", "Add", 1, 2));
        }

        [Fact]
        public void IniHelperReadsAndWritesThroughTheKernel32StandIn()
        {
            string file = Path.Combine(TestEnv.NewTempDir(), "a.ini");
            File.WriteAllText(file, "[One]\r\nA = 1\r\nB=two\r\n\r\n[Two]\nC=3\n");
            ReadIniFileHelper ini = new ReadIniFileHelper(file);
            Assert.Equal(new[] { "One", "Two" }, ini.GetSections());
            Assert.Equal(new[] { "A", "B" }, ini.GetKeys("one"));
            Assert.Equal("1", ini.GetItemData("One", "A"));
            Assert.Equal("dflt", ini.GetItemData("One", "C", "dflt"));

            Assert.True(ini.WriteIniData("One", "B", "changed"));
            Assert.True(ini.WriteIniData("One", "D", "added"));
            Assert.True(ini.WriteIniData("Three", "E", "new section"));
            Assert.Equal("changed", ini.GetItemData("One", "B"));
            Assert.Equal(new[] { "A", "B", "D" }, ini.GetKeys("One"));
            Assert.Equal("3", ini.GetItemData("Two", "C"));
            Assert.Equal("new section", ini.GetItemData("Three", "E"));

            Assert.Null(new ReadIniFileHelper(file + ".missing").GetSections());
            Assert.False(new ReadIniFileHelper(file + ".missing").WriteIniData("One", "A", "x"));
        }
    }
}
