/*
 * Runs the DalnoTia launcher end to end. Each test copies its built folder, rewrites keys in
 * Config/Config.conf, and starts it under xvfb-run, either driven by a generated shell script
 * using xdotool or left to run on its own. The asserts read what the script prints, what the
 * launcher writes back to Config.conf, and the marker files its started programs leave in the
 * folder. The last test checks CSScriptHelper, which compiles a C# source file and calls its
 * methods by name.
 */
using OLP_CommBase.Util;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Copies DalnoTia's folder and sets the given Config.conf keys (each line "Key=value").
        /// </summary>
        static string CopyLauncher(string config)
        {
            string dir = TestEnv.NewTempDir();
            TestEnv.CopyDir(TestEnv.OutputOf("DalnoTia"), dir);
            string conf = Path.Combine(dir, "Config", "Config.conf");
            string text = File.ReadAllText(conf);
            foreach (string line in config.Split('\n'))
                text = Regex.Replace(text, "(?m)^" + line.Split('=')[0] + "=.*$", line);
            File.WriteAllText(conf, text);
            return dir;
        }

        /// <summary>
        /// Runs DalnoTia.exe from a copy set up by CopyLauncher under xvfb-run while the sh script
        /// drives it through xdotool: under Mono's X11 driver each control is an X window named by
        /// its text. win waits for a visible window by name; click clicks one. Returns the folder
        /// and what the script printed.
        /// </summary>
        static string RunLauncher(string config, string script, out string output)
        {
            string dir = CopyLauncher(config);
            // The script starts the launcher, waits for the window titled with Config's Title,
            // runs the test's lines, and then kills the launcher. win tries 150 times at 0.2 s,
            // about 30 s, and prints nothing if no window appears.
            File.WriteAllText(Path.Combine(dir, "run.sh"), "mono DalnoTia.exe & app=$!\n"
                + "win() { for i in $(seq 150); do w=$(xdotool search --onlyvisible --name \"^$1$\" | head -1); [ -n \"$w\" ] && { echo $w; return; }; sleep 0.2; done; }\n"
                + "click() { xdotool mousemove --window $1 5 5 click 1; sleep 0.5; }\n"
                + "names() { xdotool search --onlyvisible --name . getwindowname %@ 2>/dev/null; }\n"
                + "win \"$(sed -n 's/^Title=//p' Config/Config.conf)\" >/dev/null\n" + script + "\nkill $app 2>/dev/null\n");
            Process app = Process.Start(new ProcessStartInfo("xvfb-run", "-a sh run.sh")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            // ReadToEnd returns once the script's output closes. The WaitForExit after it bounds
            // how long xvfb-run may take to end.
            output = app.StandardOutput.ReadToEnd();
            Assert.True(app.WaitForExit(60000), "the launcher run did not end");
            return dir;
        }

        [Fact]
        public void WindowIsLaidOutFromConfig()
        {
            string output;
            // The names helper prints every visible window's name, one per line, and the asserts
            // check those names.
            RunLauncher("Title=Bench layout\nIsShowHeight=false\nIsPwdLogin=true", "names", out output);
            string[] names = output.Split('\n');
            Assert.Contains("Bench layout", names);
            // With IsShowHeight false, the low side's label appears and the high side's does not.
            Assert.Contains("LOW VOLTAGE", names);
            Assert.DoesNotContain("HIGH VOLTAGE", names);
            // With IsPwdLogin true, exactly one OPERATOR ACCESS button shows and no USER FREE
            // ACCESS button.
            Assert.Single(names, "OPERATOR ACCESS");
            Assert.DoesNotContain("USER FREE ACCESS", names);
        }

        [Fact]
        public void FreeAccessButtonStartsItsSidesProgramAndCloses()
        {
            string output;
            // The high side's button is the one further right.
            string dir = RunLauncher("IsPwdLogin=false\nHeightParameters=\"high started\"",
                "win 'USER FREE ACCESS' >/dev/null\n"
                + "click $(for w in $(xdotool search --onlyvisible --name '^USER FREE ACCESS$'); do echo \"$(xdotool getwindowgeometry $w | sed -n 's/.*Position: \\([0-9]*\\),.*/\\1/p') $w\"; done | sort -n | tail -1 | cut -d' ' -f2)\n"
                + "sleep 3; kill -0 $app 2>/dev/null && echo still running", out output);
            Assert.DoesNotContain("still running", output);
            Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(dir, "high started")), 5000));
            Assert.False(File.Exists(Path.Combine(dir, "LowSideStarted.txt")));
        }

        [Fact]
        public void WrongPasswordsLowerTheRetryCountAndTheLastRetryLocksTheButtons()
        {
            string output;
            // Tab goes to the low side's password box; Return presses OPERATOR ACCESS.
            string dir = RunLauncher("IsPwdLogin=true\nRCount=2",
                "xdotool key Tab type wrong; xdotool key Return\nclick $(win OK)\ngrep RCount Config/Config.conf\n"
                + "click $(win 'OPERATOR ACCESS')\nclick $(win OK)\nclick $(win 'OPERATOR ACCESS')\n"
                + "names | grep -c Warning\ngrep Remainder Config/Config.conf; sleep 2; grep Remainder Config/Config.conf", out output);
            string[] lines = output.Split('\n');
            // The single wrong password lowers RCount from 2 to 1 in the config file.
            Assert.Equal("RCount=1", lines[0]);
            // Locked: a further click shows no second warning.
            Assert.Equal("0", lines[1]);
            // The second Remainder reading is lower than the first, so the value keeps going down
            // while the buttons are locked.
            int first = int.Parse(lines[2].Split('=')[1]), later = int.Parse(lines[3].Split('=')[1]);
            Assert.True(first > 0 && later < first, output);
        }

        [Fact]
        public void DirectStartRunsTheLowSideProgramThroughTheScriptAndCloses()
        {
            // With IsShow false, the test expects the launcher to start the low side's program and
            // close without any clicks.
            string dir = CopyLauncher("IsShow=false\nLowParameters=\"low started\"");
            // From its folder, then from another one: the program starts in the current folder.
            foreach (string cwd in new[] { dir, TestEnv.NewTempDir() })
            {
                // The exe is given by full path, and the marker is expected in cwd, the working
                // folder, not in the exe's folder.
                Process app = Process.Start(new ProcessStartInfo("xvfb-run", "-a mono " + Path.Combine(dir, "DalnoTia.exe")) { WorkingDirectory = cwd, UseShellExecute = false });
                Assert.True(app.WaitForExit(60000), "DalnoTia did not close");
                Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(cwd, "low started")), 5000));
            }
        }

        [Fact]
        public void ScriptHelperRunsAMethodAndGivesNullOnErrors()
        {
            string dir = TestEnv.NewTempDir();
            string script = Path.Combine(dir, "Calc.cs");
            File.WriteAllText(script, "public class Calc { public int Add(int a, int b) { return a + b; } public static string Name() { return \"calc\"; } }");
            CSScriptHelper helper = new CSScriptHelper(script);
            // Execute returns the method's result as an object. Both the instance method Add and
            // the static Name can be called.
            Assert.Equal(5, helper.Execute("Calc", "Add", 2, 3));
            Assert.Equal("calc", helper.Execute("Calc", "Name"));
            // A missing method, a wrong argument type, source that does not compile, and a missing
            // file all give null instead of an exception.
            Assert.Null(helper.Execute("Calc", "Missing"));
            Assert.Null(helper.Execute("Calc", "Add", "wrong", 3));

            File.WriteAllText(Path.Combine(dir, "Bad.cs"), "public class Bad { int }");
            Assert.Null(new CSScriptHelper(Path.Combine(dir, "Bad.cs")).Execute("Bad", "X"));
            Assert.Null(new CSScriptHelper(Path.Combine(dir, "None.cs")).Execute("Calc", "Add", 1, 2));
        }
    }
}
