/*
 * Normalizes the content control on a Word document's cover-name paragraph by retagging it
 * "StdName", and provides helpers used around it. IsStdNameControl applies the same trimmed,
 * case-insensitive tag test, so a control retagged here is recognized later. PruneClosedHosts
 * drops entries from the shared DateEventHosts list whose document can no longer be read.
 * ToastLandscapeMissing asks the user, at most once every two minutes, whether to keep an orphan
 * landscape page, and parents that dialog to the window from HostWindowHandle.
 */
using System;
using MsgBoxResult = Microsoft.VisualBasic.MsgBoxResult;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static bool NormalizeCoverNameControl(dynamic doc)
        {
            try
            {
                // Word paragraph indices start at 1, so a non-positive result means the paragraph
                // was not found and nothing is changed.
                int paraIndex = FindParagraphByXmlHint(doc, "GBalritro_文件名称");
                if (paraIndex <= 0) return false;

                dynamic control;
                string tag;
                try
                {
                    dynamic range = doc.Paragraphs[paraIndex].Range;
                    // Only the first content control in the paragraph is examined; a paragraph
                    // without controls is left alone.
                    if ((int)range.ContentControls.Count <= 0) return false;
                    control = range.ContentControls[1];
                }
                catch { return false; }

                tag = string.Empty;
                // If reading Tag fails, tag stays empty, so the control is still retagged rather
                // than skipped.
                try { tag = (Convert.ToString(control.Tag) ?? string.Empty).Trim(); }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7374 (Convert.ToString(control.Tag) ?? string.Empty).Trim() 失败]：" + ex.Message); }
                // Returns false when nothing needs changing; for example " stdname " already
                // matches after trimming and case folding.
                if (string.Equals(tag, "StdName", StringComparison.OrdinalIgnoreCase)) return false;

                // The Tag and Title writes fail independently and are only logged, so true is
                // returned even if both writes fail.
                try { control.Tag = "StdName"; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7380 control.Tag 失败]：" + ex.Message); }
                try { control.Title = "标准名称"; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7381 control.Title 失败]：" + ex.Message); }
                Diag.Log("WordBridge：封面名称控件已归一为 tag=StdName（原 tag=" + tag + "）");
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：封面名称控件归一失败：" + ex.Message);
                return false;
            }
        }
        private static bool IsStdNameControl(Microsoft.Office.Interop.Word.ContentControl control)
        {
            try
            {
                // Any COM error while reading Tag counts as "not StdName".
                return string.Equals((control.Tag ?? string.Empty).Trim(), "StdName", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        private static void PruneClosedHosts()
        {
            // Walking backward keeps RemoveAt from shifting entries not yet visited.
            for (int i = DateEventHosts.Count - 1; i >= 0; i--)
            {
                try
                {
                    // 文档已关闭时，读取其 Name 会抛异常
                    string tmp = DateEventHosts[i].Document.Name;
                    if (tmp == null) DateEventHosts.RemoveAt(i);
                }
                catch { DateEventHosts.RemoveAt(i); }
            }
        }
        /// <summary>
        /// 取宿主程序（当前要修排版的那个 Word / WPS）活动窗口的原生句柄，作为 MessageBox
        /// 的 hWnd——只有指定了归属窗口，对话框才会开在宿主窗口内、置于其 Z 序之上，
        /// 而不是开在后台变成「后面是空的对话框」。
        /// 取自 Application.ActiveWindow.Hwnd；取不到时返回 IntPtr.Zero。
        /// </summary>
        internal static IntPtr HostWindowHandle()
        {
            try
            {
                dynamic app = Application;
                if (app == null) return IntPtr.Zero;
                dynamic active = app.ActiveWindow;
                if (active != null)
                {
                    // A zero handle is treated the same as having no active window.
                    int hwnd = Convert.ToInt32(active.Hwnd);
                    if (hwnd != 0) return new IntPtr(hwnd);
                }
                return IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：取宿主窗口句柄失败（提示条退到屏幕右下角）："
                         + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 「末条文字视为右页」但发现最后一条文字上方还有孤立横排时，告诉用户一下
        /// （2 分钟内只提示一次：文档里所有带缺失横排页的章节都会触发）。
        /// </summary>
        private static void ToastLandscapeMissing(object doc, string detail)
        {
            try
            {
                if (!Ui.Toast.Enabled) return;
                // Throttle shared across calls: a second call 90 seconds after the first is
                // ignored. The timestamp is set before the dialog appears, so a failed dialog
                // still suppresses the next two minutes.
                if (DateTime.Now - _lastLandscapeToast < TimeSpan.FromMinutes(2)) return;
                _lastLandscapeToast = DateTime.Now;
                // 弹窗挪出当前调用栈，稍后再弹
                var defer = new System.Windows.Forms.Timer { Interval = 150 };
                defer.Tick += delegate
                {
                    defer.Stop();
                    defer.Dispose();
                    dynamic d = doc;
                    if (!Utils.BringWindowToFront(d)) return; // 文档已关闭，本次不弹
                    const string Msg = "检测到章节末条文字上方有一页孤立横排，且其下方已无文字。\n\n"
                        + "这种「文字横排页」通常是手机/微信转发文章粘进正文的伴生残留（既不在章节起始也不在链条中），会被忽略。\n\n"
                        + "若这正是转发文章伴生页（手机/网页粘进正文，动过也不影响正文成文），直接点【否】忽略；\n"
                        + "极少数情况下确属需保留的竖排表格/统计页，请点【是】保留并继续为其补页。";
                    MsgBoxResult result = GBTHelper.Ui.GBTMessageBox.Show(
                        Msg,
                        "孤立横排",
                        GBTHelper.Ui.GBTMessageBoxButton.YesNo,
                        GBTHelper.Ui.GBTMessageBoxIcon.Question,
                        GBTHelper.Ui.GBTMessageBoxDefault.Second,
                        HostWindowHandle());
                    // Only Yes sets KeepOrphanLandscape, and nothing here clears it; the default
                    // is the second button (No), so accepting the default ignores the page.
                    if (result == MsgBoxResult.Yes)
                    {
                        Diag.KeepOrphanLandscape = true;
                        Diag.Log(DocSession.FormatRunLog(d) + " 权威拆分：孤立横排页用户选择保留（即使不源自文首链条也不移除）");
                    }
                };
                defer.Start();
            }
            catch (Exception ex) { Diag.Log("WordBridge：弹出横排缺书眉提示条失败（忽略）：" + ex.Message); }
        }
    }
}
