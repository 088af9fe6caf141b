/*
 * Tests of About, the update check, the startup notice and the settings dialog, run against the
 * local Feed. The dialogs are driven by answers passed to Ui.Click. A handler built by When keeps
 * returning false until a label shows the expected status, so the Ui timer retries it on later
 * ticks until the download or check finishes. Dispose puts the feed and the update state back
 * after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Rules;
using GBTHelper.Update;
using Xunit;

namespace GBTHelper.Tests
{
    /// <summary>About and update against the feed the tests serve on 127.0.0.1, the startup notice, settings.</summary>
    public class UpdateSettingsTests : IDisposable
    {
        /// <summary>
        /// Restores the default feed version, brings the feed back up and empties the skipped and
        /// notified state, so one test cannot change what the next sees.
        /// </summary>
        public void Dispose()
        {
            Feed.Version = "1.1.0";
            Feed.Down = false;
            UpdateService.SetState("skipped", "");
            UpdateService.SetState("notified", "");
        }

        /// <summary>A handler that waits until the form's label shows the text, then clicks the button.</summary>
        private static Func<Form, bool> When(string status, string button)
        {
            // Returning false leaves this answer at the head of the queue, and it is tried again
            // on the next timer tick.
            return f =>
            {
                // The label text must match exactly, not just as a prefix.
                if (!Ui.All(f).OfType<Label>().Any(l => l.Text == status)) return false;
                Button b = Ui.All(f).OfType<Button>().First(x => x.Visible && x.Text.StartsWith(button, StringComparison.Ordinal));
                // The click is posted with BeginInvoke, so it runs after the timer handler
                // returns.
                f.BeginInvoke((MethodInvoker)delegate { b.PerformClick(); });
                return true;
            };
        }

        [Fact]
        public void AboutFindsTheNewVersionAndDownloadsTheInstaller()
        {
            // The answers are taken in order: the 检测升级 button, then the "new version" status, then
            // the "verified" status.
            Ui.Click("btnAbout", "检测升级", When("发现新版本 1.1.0", "立即更新"), When("下载完成，校验通过", "确定"));
            string update = Path.Combine(AppPaths.Root, "update");
            // Single requires exactly one file named with the 1.1.0_ prefix.
            string installer = Directory.GetFiles(update, "1.1.0_*.exe").Single();
            // The downloaded file matches the served installer byte for byte, by hash.
            Assert.Equal(GBTHelper.Setup.Text.Sha256(Feed.Installer), GBTHelper.Setup.Text.Sha256(installer));
        }

        [Fact]
        public void AboutSaysWhenTheVersionIsCurrentOrTheFeedIsDown()
        {
            Feed.Version = UpdateService.CurrentVersion;
            Ui.Click("btnAbout", "检测升级", When("已是最新版本", "确定"));
            Feed.Down = true;
            Ui.Click("btnAbout", "检测升级", When("检测失败", "确定"));
        }

        [Fact]
        public void VersionRulesNewerSameSkippedAndMalformed()
        {
            // The default feed version, 1.1.0, counts as newer than the running version.
            Assert.True(UpdateService.Check().HasNew);
            Feed.Version = UpdateService.CurrentVersion;
            UpdateCheckResult same = UpdateService.Check();
            Assert.True(same.Ok);
            Assert.False(same.HasNew);
            // A null Version makes the feed serve HTML, which must give Ok = false and the 格式不对
            // error.
            Feed.Version = null;
            UpdateCheckResult malformed = UpdateService.Check();
            Assert.False(malformed.Ok);
            Assert.Contains("格式不对", malformed.Error);

            Feed.Version = "1.1.0";
            // Empties the checked state before each CheckInBackground call.
            UpdateService.SetState("checked", "");
            Assert.Equal("1.1.0", UpdateService.CheckInBackground().Version);
            UpdateService.MarkSkipped("1.1.0");
            UpdateService.SetState("checked", "");
            // Once 1.1.0 is marked skipped, the background check returns null.
            Assert.Null(UpdateService.CheckInBackground());
        }

        [Fact]
        public void StartupShowsTheNoticeAndItsSkipIsRemembered()
        {
            // Polls every 200 ms for up to 10 s for the notice shown at startup. FormsSeen keeps
            // every form type seen since the host started.
            for (int i = 0; i < 50 && !Ui.FormsSeen.Contains("UpdateToastForm"); i++) Ui.Wait(200);
            Assert.Contains("UpdateToastForm", Ui.FormsSeen);
            Ui.Run(() => UpdateToastForm.ShowFor(null, UpdateService.Check().Info));
            Ui.Run(() =>
            {
                Form toast = Application.OpenForms.Cast<Form>().Last(f => f is UpdateToastForm);
                Button skip = Ui.All(toast).OfType<Button>().First(b => b.Text == "跳过此版本");
                // Calls the protected OnClick through reflection to raise the skip button's Click
                // directly.
                typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(skip, new object[] { EventArgs.Empty });
            });
            Assert.Equal("1.1.0", UpdateService.GetState("skipped"));
        }

        [Fact]
        public void SettingsSavesTheRulesEnabledState()
        {
            // Waits until the settings form shows a ListView with checkboxes, then unticks
            // intro_missing and saves.
            Func<Form, bool> untick = f =>
            {
                ListView list = Ui.All(f).OfType<ListView>().FirstOrDefault(l => l.CheckBoxes);
                if (list == null) return false;
                list.Items.Cast<ListViewItem>().First(i => ((RuleDefinition)i.Tag).Id == "intro_missing").Checked = false;
                f.BeginInvoke((MethodInvoker)delegate { Ui.All(f).OfType<Button>().First(b => b.Text == "保存并关闭").PerformClick(); });
                return true;
            };
            try
            {
                Ui.Click("btnSettings", untick);
                // The enabled-state file stores the rule as the line "intro_missing=0".
                Assert.Contains("intro_missing=0", File.ReadAllLines(RuleSet.EnabledStatePath));
                Assert.False(RuleSet.Load().Rules.First(r => r.Id == "intro_missing").Enabled);
            }
            finally { File.Delete(RuleSet.EnabledStatePath); AppState.ReloadRules(); }
        }
    }
}
