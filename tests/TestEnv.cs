/*
 * Helpers that locate sibling project build outputs from the test run folder, make unique temp
 * folders, copy folder trees and poll a condition until a timeout.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Paths of the built programs, temporary folders and waiting.
    /// </summary>
    static class TestEnv
    {
        public static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Output folder of a project built beside the tests, e.g. "DalnoTia".</summary>
        public static string OutputOf(string folder)
        {
            DirectoryInfo net48 = new DirectoryInfo(TestDir.TrimEnd('/'));
            // Climbs four levels from the framework folder, so tests/bin/Debug/net48 gives
            // root/DalnoTia/bin/Debug/net48.
            return Path.Combine(net48.Parent.Parent.Parent.Parent.FullName, folder, "bin", net48.Parent.Name, net48.Name);
        }

        /// <summary>The repository's stubs/ folder.</summary>
        public static string StubsDir
        {
            // Three ".." steps go from stubs/bin/Debug/net48 back up to stubs, and GetFullPath
            // resolves them.
            get { return Path.GetFullPath(Path.Combine(OutputOf("stubs"), "..", "..", "..")); }
        }

        public static string NewTempDir()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            string dir = Path.Combine(Path.GetTempPath(), "benchtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void CopyDir(string from, string to)
        {
            // Folders are created first so every copied file has a target folder.
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to), true);
        }

        public static bool WaitFor(Func<bool> condition, int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked at least once and then polled every 50 ms, returning false
            // once more than ms has elapsed.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }
    }
}
