/*
 * Handles Word host events for documents that carry the standard styles. Before save and before
 * print it runs upkeep steps and checks landscape boxes for missing running heads or page numbers;
 * on save it only warns, with a blinking status bar and a toast, and on print a yes/no prompt can
 * cancel. Selection changes and content-control exits keep the body name line in step with the
 * cover. Date controls are held to digit-only text of bounded length. Each step sits in its own
 * try block that logs through Diag, so a failing step neither stops later steps nor cancels save
 * or print.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>状态栏闪烁警示文字（非模态：不弹窗，闪 times 次后自动停并恢复）。</summary>
        static void BlinkStatusWarning(string text, int times, int onMilliseconds, int offMilliseconds)
        {
            try
            {
                // Late binding lets the same StatusBar property take the warning string here and
                // false when the timer finishes.
                dynamic app = Application;
                if (app == null || string.IsNullOrEmpty(text)) { return; }

                // The timer and its Tick handler are created once and reused by later calls, which
                // only reset the shared text, state and counter.
                if (_statusBlinkTimer == null)
                {
                    _statusBlinkTimer = new System.Windows.Forms.Timer();
                    _statusBlinkTimer.Tick += delegate
                    {
                        try
                        {
                            // Worked count: with times 5 the counter starts at 10, and ten ticks
                            // alternate off and on, ending with the text shown. The eleventh tick
                            // finds the counter at zero, stops the timer and releases the status
                            // bar.
                            if (_statusBlinkLeft <= 0)
                            {
                                _statusBlinkTimer.Stop();
                                dynamic appStop = Application;
                                if (appStop != null)
                                {
                                    appStop.StatusBar = false;                       // 交还状态栏所有权
                                }
                                return;
                            }
                            _statusBlinkOn = !_statusBlinkOn;
                            _statusBlinkLeft--;
                            dynamic appTick = Application;
                            if (appTick != null)
                            {
                                appTick.StatusBar = _statusBlinkOn ? _statusBlinkText : "";
                            }
                            // The next wait matches the state just drawn: the on length while the
                            // text is showing, the off length while it is blank.
                            _statusBlinkTimer.Interval = _statusBlinkOn ? onMilliseconds : offMilliseconds;
                        }
                        catch (Exception exInner)
                        {
                            // Stopping here keeps a status bar that keeps failing from raising an
                            // error and a log entry on every tick.
                            try { _statusBlinkTimer.Stop(); } catch { }
                            Diag.Log("WordBridge：状态栏闪烁失败（已停止）：" + exInner.Message);
                        }
                    };
                }

                _statusBlinkText = text;
                _statusBlinkOn = true;
                // Math.Max turns a zero or negative times into one blink, which is two ticks.
                _statusBlinkLeft = Math.Max(1, times) * 2;                            // 每次闪=亮+灭
                app.StatusBar = text;
                // Stopping before restarting makes a new call replace a blink already running,
                // using the new text and a fresh count, instead of adding a second cycle.
                _statusBlinkTimer.Stop();
                _statusBlinkTimer.Interval = onMilliseconds;
                _statusBlinkTimer.Start();
            }
            catch (Exception exStart)
            {
                Diag.Log("WordBridge：状态栏闪烁启动失败（忽略）：" + exStart.Message);
            }
        }

        /// <summary>
        /// 打印前询问：横向功能框缺书眉/页码时返回 true 才真正打印。
        /// 回归用环境变量 GBTHELPER_AUTORUN（非空）跳过弹窗直接返回 true（保持无人
        /// 值守可跑）；环境读取失败时仍会弹窗。
        /// </summary>
        private static bool AskLandscapeBeforePrint(string detail)
        {
            try
            {
                // Any non-empty value, whatever its content, skips the dialog and allows printing.
                if (!string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN")))
                {
                    return true;
                }
            }
            catch (Exception exAutorun)
            {
                Diag.Log("WordBridge：读 AUTORUN 失败（忽略）：" + exAutorun.Message);
            }

            try
            {
                // Button2 makes No the default, so pressing Enter returns to editing rather than
                // printing.
                bool go = MessageBox.Show(
                    "横向页" + detail + "还没有书眉或页码。\r\n\r\n点「是」继续打印 —— 这几页打印出来会缺书眉和页码。\r\n点「否」返回修改 —— 再点功能区「生成页面 → 刷新横排书眉」可一次补齐。",
                    "横向页缺少书眉页码",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                Diag.Log("WordBridge：打印前询问 —— 用户选择「" + (go ? "继续打印" : "返回修改") + "」");
                return go;
            }
            catch (Exception exDlg)
            {
                // If the dialog cannot be shown, printing goes ahead rather than being blocked.
                Diag.Log("WordBridge：打印前询问失败（按继续打印处理）：" + exDlg.Message);
                return true;
            }
        }

        /// <summary>保存前：非破坏式体检横排功能框的书眉/页码，缺失则状态栏闪烁提醒（不拦保存）。</summary>
        private static void OnDocumentBeforeSave(Microsoft.Office.Interop.Word.Document doc, ref bool saveAsUI, ref bool cancel)
        {
            try
            {
                // This return leaves the whole handler, so documents without the standard styles
                // get none of the later steps.
                if (doc == null || !HasStandardStyles(doc)) { return; }

                // The full cover-to-body name sync runs only when the quick field refresh reports
                // false.
                if (!SkeletonBuilder.RefreshNameFieldsQuick(doc))
                {
                    SkeletonBuilder.SyncBodyNameFromCover(doc, false);
                }
            }
            catch (Exception exSync)
            {
                Diag.Log("WordBridge：保存前同步正文名称失败（不拦保存）：" + exSync.Message);
            }

            try
            {
                UpdateFormulaFields(doc);
            }
            catch (Exception exF)
            {
                Diag.Log("WordBridge：保存前刷新公式域失败（不拦保存）：" + exF.Message);
            }

            try
            {
                CompactAnnexTocEntries(doc);
            }
            catch (Exception exAnnexToc)
            {
                Diag.Log("WordBridge：保存前整理目次附录条目失败（不拦保存）：" + exAnnexToc.Message);
            }

            try
            {
                // Inspection only reads the document; a MissingPages count above zero triggers the
                // warnings, and saving is never cancelled.
                LandscapeInspection info = InspectLandscapeBoxes(doc);
                if (info.MissingPages > 0)
                {
                    Diag.Log("WordBridge：保存前检查发现 横排页" + info.Detail + "缺书眉/页码（未修改文档）");
                    BlinkStatusWarning("⚠  请检查页眉页脚", 5, 600, 400);
                    ToastLandscapeMissing(doc, info.Detail);
                }
            }
            catch (Exception exLs)
            {
                Diag.Log("WordBridge：保存前检查横排书眉页码失败（不拦保存）：" + exLs.Message);
            }
        }

        /// <summary>打印前：刷新公式域，检查横排书眉页码，缺失时询问是否继续（任一失败都不阻止打印）。</summary>
        private static void OnDocumentBeforePrint(Microsoft.Office.Interop.Word.Document doc, ref bool cancel)
        {
            try
            {
                // As in the save handler, this return skips the landscape check too, so other
                // documents print unchecked.
                if (doc == null || !HasStandardStyles(doc)) { return; }
                UpdateFormulaFields(doc);
            }
            catch (Exception exF)
            {
                Diag.Log("WordBridge：打印前刷新公式域失败（不拦打印）：" + exF.Message);
            }

            try
            {
                LandscapeInspection info = InspectLandscapeBoxes(doc);
                if (info.MissingPages > 0)
                {
                    // Only a No answer sets cancel. An autorun setting or a dialog failure both
                    // count as Yes.
                    if (!AskLandscapeBeforePrint(info.Detail))
                    {
                        cancel = true;
                        Diag.Log("WordBridge：横向页" + info.Detail + "缺书眉/页码，已按用户选择取消打印");
                    }
                    else
                    {
                        Diag.Log("WordBridge：横向页" + info.Detail + "缺书眉/页码，用户选择继续打印");
                    }
                }
            }
            catch (Exception exLs)
            {
                Diag.Log("WordBridge：打印前检查横排书眉页码失败（不拦打印）：" + exLs.Message);
            }
        }

        /// <summary>
        /// WindowSelectionChange：选区一变就进这里（进来就计数）；离开封面时同步正文名称行。
        /// </summary>
        private static void OnWindowSelectionChange(Microsoft.Office.Interop.Word.Selection selection)
        {
            // 每次进来都先计数，便于诊断事件是否送达。
            SelectionChangeTicks++;
            // A selection change raised while the sync below is running is counted but otherwise
            // ignored.
            if (_selectionSyncing) { return; }

            try
            {
                Document doc;
                try { doc = selection.Document; }
                catch { return; }
                if (doc == null) { return; }

                // Only documents registered in DateEventHosts are tracked; the match is by object
                // reference, and a host whose Document throws is skipped.
                DateEventHost host = null;
                foreach (DateEventHost h in DateEventHosts)
                {
                    try { if ((object)h.Document == (object)doc) { host = h; break; } }
                    catch { }
                }
                if (host == null) { return; }

                // 选区是否还在封面（第 1 节）内。
                bool inCover;
                // If the section number cannot be read, the host's stored state is left unchanged
                // for this event.
                try { inCover = (int)((dynamic)selection).Information(2) == 1; }    // 2 = wdActiveEndSectionNumber，第 1 节 = 封面
                catch { return; }                                          // 读不出就这一拍作罢

                // 只在「上一拍在 Cover 内 → 这一拍不在了」时触发 —— 真正的出口，
                // 而不是每次选区变化都触发（否则用户在目录页上动鼠标也会反复同步）。
                bool leftCover = host.WasInCoverInput && !inCover;
                // State is kept per host, so each document tracks its own cover exit. Example:
                // stored true and now in section 2 gives leftCover true; a stored false never
                // triggers.
                host.WasInCoverInput = inCover;
                if (!leftCover) { return; }

                // 出口处直接同步；同步期间屏蔽重入。
                _selectionSyncing = true;
                try
                {
                    if (SkeletonBuilder.SyncBodyNameFromCover(doc, false))
                    {
                        Diag.Log("WordBridge：离开封面输入框，正文名称行已自动刷新");
                    }
                }
                finally
                {
                    _selectionSyncing = false;
                }
            }
            catch (Exception exSel)
            {
                Diag.Log("WordBridge：选区变化同步名称失败（忽略）：" + exSel.Message);
            }
        }

        /// <summary>
        /// Exit of a date content control. If the text isn't pure digits within
        /// the control's permitted length, pop a warning and wipe it.
        /// </summary>
        private static void OnDateControlExit(Microsoft.Office.Interop.Word.ContentControl control, ref bool cancel)
        {
            try
            {
                // A null Tag becomes empty, and IsDateControlTag rejects it.
                string tag = control.Tag ?? "";

                // （标准模板）封面名称输入框退出时，同步正文页名称行；不取消退出。
                if (IsStdNameControl(control))
                {
                    try
                    {
                        // The name control is never cancelled or validated. A sync failure is
                        // logged and the exit still completes.
                        Microsoft.Office.Interop.Word.Document nameDoc = control.Range.Document;
                        SkeletonBuilder.SyncBodyNameFromCover(nameDoc, false);
                    }
                    catch (Exception exThumb)
                    {
                        Diag.Log("WordBridge：同步正文页名称失败：" + exThumb.Message);
                    }
                    return;
                }

                if (!IsDateControlTag(tag)) { return; }

                // Month and Day keep the default of two digits; only a tag ending in Year allows
                // four.
                int max = 2;
                string label = "日期";
                if (tag.EndsWith("Year", StringComparison.OrdinalIgnoreCase))  { max = 4; label = "年份"; }
                else if (tag.EndsWith("Month", StringComparison.OrdinalIgnoreCase)) { label = "月份"; }
                else if (tag.EndsWith("Day", StringComparison.OrdinalIgnoreCase))   { label = "日期"; }

                // \r and \x07 are removed before trimming, so an unchanged empty control counts as
                // empty and is accepted.
                string text = (control.Range.Text ?? "").Replace("\r", "").Replace("\x07", "").Trim();
                if (text.Length == 0) { return; }                      // empty is fine (optional)

                bool allDigits = true;
                // Only ASCII 0 to 9 pass. "2024" is valid in a Year control, while "20245", "12a"
                // or full-width digits are rejected.
                foreach (char c in text) { if (c < '0' || c > '9') { allDigits = false; break; } }
                if (allDigits && text.Length <= max) { return; }       // valid — leave it

                // Setting cancel stops the exit from completing. The warning is shown before the
                // text is cleared, so the dialog can quote the rejected input.
                cancel = true;
                ShowDateWarning(label, max, text);
                try { control.Range.Text = ""; }
                catch (Exception exClear) { Diag.Log("静默忽略 [WordBridge.cs:7717 清空失败也不拦截作者修改]：" + exClear.Message); }
            }
            catch (Exception exCtrl) { Diag.Log("静默忽略 [WordBridge.cs:7722 校验本身出故障时不拦人，放行]：" + exCtrl.Message); }
        }

        /// <summary>日期/年份控件的 Tag 命名（GBTHelper/Publish…、/Impl…、*Year/*Month/*Day）。</summary>
        internal static bool IsDateControlTag(string tag)
        {
            // The prefix test is case-sensitive and the suffix test is not. For example,
            // "GBTHelper/ImplMONTH" passes and "gbthelper/PublishYear" fails.
            if (string.IsNullOrEmpty(tag)) { return false; }
            if (!tag.StartsWith("GBTHelper/Publish", StringComparison.Ordinal) &&
                !tag.StartsWith("GBTHelper/Impl", StringComparison.Ordinal)) { return false; }
            return tag.EndsWith("Year", StringComparison.OrdinalIgnoreCase) ||
                   tag.EndsWith("Month", StringComparison.OrdinalIgnoreCase) ||
                   tag.EndsWith("Day", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 日期格式提示框：说明只能输入数字及最大位数，提示已清空。
        /// </summary>
        private static void ShowDateWarning(string label, int max, string bad)
        {
            try
            {
                // A failed dialog is only logged; the caller still cancels the exit and clears the
                // text.
                MessageBox.Show(
                    "「" + label + "」只能输入数字，且不超过 " + max.ToString() + " 位。\n\n刚才输入的「" + bad + "」不合法，已清空，请重新输入。",
                    "GBTHelper — 日期格式",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            catch (Exception exShow) { Diag.Log("静默忽略 [WordBridge.cs:7759 提示框失败时静默放行]：" + exShow.Message); }
        }
    }
}
