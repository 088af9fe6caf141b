using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace GBTHelper.Tests
{
    /// <summary>The add-in's own acceptance harness, started through GBTHELPER_AUTORUN as the host starts it.</summary>
    public class AutorunTests
    {
        [Fact]
        public void SelfTestRunsAfterTheRibbonLoadsAndPasses()
        {
            Env.Init();
            string data = Env.Temp("autorun");
            string word = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Word.exe");
            var start = new ProcessStartInfo(Environment.OSVersion.Platform == PlatformID.Unix ? "mono" : word,
                Environment.OSVersion.Platform == PlatformID.Unix ? "\"" + word + "\"" : "") { UseShellExecute = false };
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            start.EnvironmentVariables["GBTHELPER_AUTORUN"] = "selftest";
            start.EnvironmentVariables["GBTHELPER_AUTORUN_DELAY"] = "1";
            string report = Path.Combine(data, "GBTHelper", "export", "selftest-last.txt");
            using (Process word1 = Process.Start(start))
            {
                try
                {
                    for (int i = 0; i < 600 && !(File.Exists(report) && File.ReadAllText(report).Contains("自检结论")); i++) Thread.Sleep(200);
                }
                finally
                {
                    // Reap the child before it is disposed; a child that will not end fails this test, not the whole run.
                    if (!word1.HasExited) word1.Kill();
                    Assert.True(word1.WaitForExit(30000), "Word.exe still running 30 s after it was killed");
                }
            }
            string text = File.ReadAllText(report);
            Assert.Contains("自检结论：全部通过", text);
        }
    }
}
