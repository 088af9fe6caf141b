/*
 * Tests that drive the setup engine against the registry and temporary folders. Installs put files
 * and registry values in place, and the tests check that uninstall takes them away again. Each
 * test makes its own folders through Env.Temp and undoes its registry writes or installs in a
 * finally block, so later tests start without leftovers. Main calls the setup assembly's entry
 * point the way a command line would. The wizard test sets private controls through Ui helpers and
 * polls until the install finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Setup;
using Microsoft.Win32;
using Xunit;

namespace GBTHelper.Tests
{
    /// <summary>The installer on Mono's registry: probe, install, uninstall, self-test, the wizard and the rules they rest on.</summary>
    public class InstallerTests
    {
        private const string AddinKey = @"Software\Microsoft\Office\Word\Addins\GBTHelper";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper";
        /// <summary>
        /// The trust key path ends in the inclusion GUID in "D" format, which is hyphenated and has
        /// no braces.
        /// </summary>
        private static readonly string TrustKey = @"Software\Microsoft\VSTO\Security\Inclusion\" + Text.InclusionGuid().ToString("D");

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test.
        /// </summary>
        public InstallerTests() { Env.Init(); }

        private static object Value(string key, string name, RegistryKey root = null)
        {
            // Returns null for a missing key as well as a missing value, so the Null checks after
            // uninstall hold whether the key or only the value was removed. The default root is
            // HKCU.
            using (RegistryKey k = (root ?? Registry.CurrentUser).OpenSubKey(key)) return k == null ? null : k.GetValue(name);
        }

        private static int Main(params string[] args)
        {
            // The entry point takes string[], so args is wrapped as the single element of the
            // object array. The int cast exposes the exit code, and the tests expect 0.
            return (int)typeof(Engine).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private static InstallResult Install(string dir, List<StepEvent> steps)
        {
            // A per-user install with runtime download and Word start both off, so nothing outside
            // the test folder is launched.
            var o = new InstallOptions { InstallDir = dir, PerUser = true, AutoDownloadRuntime = false, AutoStartWord = false };
            // steps.Add collects every step event. The last argument is a callback that always
            // returns false.
            return Engine.Install(o, steps.Add, () => false);
        }

        [Fact]
        public void ProbeReportsTheKernelAsTheOsAndTheMissingRuntimes()
        {
            EnvReport env = Engine.Probe(Env.Temp("probe"));
            Assert.StartsWith("Windows " + Environment.OSVersion.Version.Major + ".", env.OsText);
            // The OS counts as supported only from major version 6 upward.
            Assert.Equal(Environment.OSVersion.Version.Major >= 6, env.OsSupported);
            Assert.False(env.VstoOk);
            Assert.Null(env.OfficeText);
            Assert.True(env.TargetWritable);
        }

        [Fact]
        public void InstallReleasesVerifiesAndRegistersThenQuietUninstallRemovesIt()
        {
            string dir = Path.Combine(Env.Temp("install"), "GBTHelper");
            var steps = new List<StepEvent>();
            InstallResult result = Install(dir, steps);
            Assert.True(result.Success, result.Summary);
            foreach (string f in Ctx.PayloadFiles) Assert.True(File.Exists(Path.Combine(dir, f)), f);
            // AbsoluteUri gives the file URI form; the add-in's Manifest value is that URI
            // followed by "|vstolocal".
            string manifest = new Uri(Path.Combine(dir, "GBTHelper.vsto")).AbsoluteUri;
            Assert.Equal(manifest + "|vstolocal", Value(AddinKey, "Manifest"));
            Assert.Equal(3, Value(AddinKey, "LoadBehavior"));
            Assert.Equal(manifest, Value(TrustKey, "Url"));
            Assert.StartsWith("<RSAKeyValue><Modulus>", (string)Value(TrustKey, "PublicKey"));
            Assert.Equal(dir, Value(UninstallKey, "InstallLocation"));
            Assert.Equal("\"" + Path.Combine(dir, "Setup.exe") + "\" /uninstall", Value(UninstallKey, "UninstallString"));
            // Last is used because one step index can report more than once; the final event for
            // index 6 must be Skipped.
            Assert.Equal(StepState.Skipped, steps.Last(s => s.Index == 6).State);
            // Every step in InstallSteps must report at least once.
            Assert.Equal(Engine.InstallSteps.Length, steps.Select(s => s.Index).Distinct().Count());
            Assert.Equal(dir, Engine.FindInstalledDir(null));

            // No folder is passed; FindInstalledDir(null) has just returned dir.
            Assert.Equal(0, Main("/uninstall", "/quiet"));
            Assert.False(Directory.Exists(dir));
            Assert.Null(Value(AddinKey, "Manifest"));
            Assert.Null(Value(TrustKey, "Url"));
            Assert.Null(Value(UninstallKey, "InstallLocation"));
        }

        [Fact]
        public void AllUsersInstallRegistersForTheMachineAndUninstallRemovesIt()
        {
            string dir = Path.Combine(Env.Temp("allusers"), "GBTHelper");
            var log = new List<string>();
            // The handler is removed in finally so later tests don't keep collecting log lines.
            Log.Line += log.Add;
            try { Engine.Install(new InstallOptions { InstallDir = dir, PerUser = false, AutoDownloadRuntime = false, AutoStartWord = false }, null, () => false); }
            finally { Log.Line -= log.Add; }
            Assert.Equal(new Uri(Path.Combine(dir, "GBTHelper.vsto")).AbsoluteUri + "|vstolocal", Value(AddinKey, "Manifest", Registry.LocalMachine));
            Assert.Equal(dir, Value(UninstallKey, "InstallLocation", Registry.LocalMachine));
            // An all-users install writes under HKLM, and the per-user key stays empty.
            Assert.Null(Value(AddinKey, "Manifest"));
            Assert.Contains(log, l => l.Contains("注册表指向的清单存在"));

            Engine.Uninstall(dir, false, null, () => false);
            Assert.Null(Value(AddinKey, "Manifest", Registry.LocalMachine));
            Assert.Null(Value(UninstallKey, "InstallLocation", Registry.LocalMachine));
        }

        [Fact]
        public void SelfTestVerifiesThePayloadAndItsSignedManifest()
        {
            string report = Path.Combine(Env.Temp("selftest"), "report.txt");
            Assert.Equal(0, Main("/selftest", report));
            string text = File.ReadAllText(report);
            Assert.Contains("结果：PASS", text);
            Assert.Contains("OK   GBTHelper.vsto", text);

            string dir = Env.Temp("payload");
            // PerUser is left at its default here, and no uninstall entry is written.
            Engine.Install(new InstallOptions { InstallDir = dir, AutoDownloadRuntime = false, AutoStartWord = false, RegisterUninstallEntry = false }, null, () => false);
            // Whitespace must be preserved because the signature digest covers the exact bytes;
            // reformatting would make CheckSignature fail.
            var xml = new System.Xml.XmlDocument { PreserveWhitespace = true };
            xml.Load(Path.Combine(dir, "GBTHelper.vsto"));
            var signed = new System.Security.Cryptography.Xml.SignedXml(xml);
            signed.LoadXml((System.Xml.XmlElement)xml.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0]);
            Assert.True(signed.CheckSignature());
            Engine.Uninstall(dir, false, null, () => false);
        }

        [Fact]
        public void NetFrameworkReleaseRule()
        {
            const string key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            try
            {
                // Each tuple holds a Release value, the expected pass result and the version text:
                // 533320 and 528040 pass, 461808 fails.
                foreach (var c in new[] { Tuple.Create(533320, true, "4.8.1"), Tuple.Create(528040, true, "4.8"), Tuple.Create(461808, false, "4.7.2") })
                {
                    using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key)) k.SetValue("Release", c.Item1, RegistryValueKind.DWord);
                    EnvReport env = Engine.Probe(Env.Root);
                    Assert.Equal(c.Item2, env.NetFxOk);
                    Assert.Contains(c.Item3, env.NetFxText);
                }
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false); }
        }

        [Fact]
        public void FindInstalledDirPrefersTheGivenFolderThenTheUninstallEntry()
        {
            string given = Env.Temp("given"), registered = Env.Temp("registered");
            // Only the registered folder holds GBTHelper.dll at first, so it wins over the empty
            // given folder. Once the dll is written into given, given wins.
            File.WriteAllText(Path.Combine(registered, "GBTHelper.dll"), "");
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKey)) k.SetValue("InstallLocation", registered);
                Assert.Equal(registered, Engine.FindInstalledDir(given));
                File.WriteAllText(Path.Combine(given, "GBTHelper.dll"), "");
                Assert.Equal(given, Engine.FindInstalledDir(given));
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); }
        }

        [Fact]
        public void WizardShowsTheEnvironmentAndInstallsFromItsButtonIntoItsOwnFolderUnderThePickedOne()
        {
            // The note file in the picked folder checks that uninstall removes only the GBTHelper
            // subfolder.
            string picked = Env.Temp("wizard"), note = Path.Combine(picked, "我的笔记.txt"), dir = Path.Combine(picked, "GBTHelper");
            File.WriteAllText(note, "笔记");
            WizardForm wizard = Ui.Run(() => { var w = new WizardForm(false); w.Show(); return w; });
            try
            {
                Assert.StartsWith("Windows ", Ui.Run(() => Ui.Field<Label>(wizard, "_osValue").Text));
                Assert.True(Ui.Run(() => Ui.Field<Button>(wizard, "_btnVsto").Visible));
                // Browse, with the picked folder typed in, sets the path to its GBTHelper
                // subfolder, as the next assertion checks.
                Ui.Run(() => { Ui.Field<TextBox>(wizard, "_txtDir").Text = picked; Ui.Field<Button>(wizard, "_btnBrowse").PerformClick(); });
                Assert.Equal(dir, Ui.Read(() => Ui.Field<TextBox>(wizard, "_txtDir").Text));
                Ui.Run(() =>
                {
                    Ui.Field<CheckBox>(wizard, "_chkRuntime").Checked = false;
                    Ui.Field<CheckBox>(wizard, "_chkStartWord").Checked = false;
                    Ui.Field<Button>(wizard, "_btnInstall").PerformClick();
                });
                // Polls up to 100 times at 100 ms, about ten seconds, until the wizard is no
                // longer busy and a dialog has been recorded.
                for (int i = 0; i < 100 && Ui.Read(() => Ui.Field<bool>(wizard, "_busy") || Ui.Dialogs.Count == 0); i++) Ui.Wait(100);
                Assert.Contains(Ui.Dialogs, d => d.Contains("安装完成"));
                // There are eight step rows; the seventh, index 6, reads 跳过 (skipped), matching
                // the per-user install test.
                Assert.Equal(new[] { "完成", "完成", "完成", "完成", "完成", "完成", "跳过", "完成" },
                    Ui.Read(() => Ui.Field<ListView>(wizard, "_steps").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
            }
            finally
            {
                Ui.Run(wizard.Close);
                // The uninstall runs even when an assertion failed, so the folder is not left for
                // later runs.
                Engine.Uninstall(dir, false, null, () => false);
            }
            Assert.False(Directory.Exists(dir));
            Assert.True(File.Exists(note));
        }
    }
}
