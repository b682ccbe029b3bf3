/*
 * Starts the built IPSetTool.exe under mono as its own process and polls ip_debug.log in the test
 * directory every 100 ms, up to 300 times or about 30 seconds, until the adapters-loaded line
 * appears. It then checks the header, the Debug level and the start-up lines, and that the process
 * is still running half a second later; finally kills it whatever the outcome, and the log is
 * deleted first so an old file cannot satisfy the checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace IPSetTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartingTheProgramLogsAndOpensTheWindowWithTheAdapters()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string logPath = Path.Combine(dir, "ip_debug.log");
            File.Delete(logPath);

            using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "IPSetTool.exe") + "\"") { UseShellExecute = false }))
            {
                try
                {
                    string log = "";
                    for (int i = 0; i < 300 && !log.Contains("Successfully loaded"); i++)
                    {
                        Thread.Sleep(100);
                        log = File.Exists(logPath) ? File.ReadAllText(logPath) : "";
                    }

                    Assert.StartsWith("====================================================", log);
                    Assert.Contains("Log Level: Debug", log);
                    Assert.Contains("[INFO] Application starting", log);
                    Assert.Contains("[DEBUG] LoadProperties", log);
                    Assert.Matches(@"\[INFO\] Successfully loaded \d+ adapters", log);
                    Thread.Sleep(500);
                    Assert.False(program.HasExited);
                }
                finally
                {
                    program.Kill();
                }
            }
        }
    }
}
