/*
 * Ribbon callbacks that act on the active Word document through WordBridge and the add-in's
 * dialogs. OnApplyStyle takes the style name from the clicked button's Tag, checks that a document
 * is open and writable, and then does one of two things: it builds a cover date group at the
 * cursor, or it installs the standard styles if the named style is missing and applies that style
 * to the selection. OnCoverParagraph reads the current cover settings, lets the user edit them in
 * a dialog, and writes them back. OnBuildSkeleton has the user pick a category from
 * TemplateLibrary, with each option colored by category, and then builds a new file from that
 * template. Every callback catches its exceptions and shows them with ShowError.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Ui;
using Microsoft.Office.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        // ① 样式区：按钮的 Tag 即要套用的样式名，套用到当前选区。
        public void OnApplyStyle(IRibbonControl control)
        {
            // A null control or an empty Tag returns here, before GuardBusy runs, so a button with
            // no style name does nothing and shows no message.
            string requestedStyle = control == null ? null : control.Tag;
            if (string.IsNullOrEmpty(requestedStyle)) return;
            if (GuardBusy("套用样式")) return;
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("套用格式", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                string writableError;
                // Writability is checked before the branches split, so both the date-group path
                // and the style path run only on a writable document.
                if (!WordBridge.EnsureWritable(doc, out writableError))
                {
                    ShowInfo("套用格式", writableError);
                    return;
                }
                string appliedStyle;
                string labelOrError;

                // 封面发布日期/实施日期两按钮直接在光标处生成联动日期组，不套用样式。
                if (string.Equals(requestedStyle, "GBalritro_封面发布日期", StringComparison.Ordinal)
                    || string.Equals(requestedStyle, "GBalritro_封面实施日期", StringComparison.Ordinal))
                {
                    // Only the implementation-date tag maps to "实施", and the other date tag maps
                    // to "发布". The kind feeds both the builder and the dialog title, so
                    // "GBalritro_封面实施日期" gives the title "封面实施日期".
                    string kind = string.Equals(requestedStyle, "GBalritro_封面实施日期", StringComparison.Ordinal) ? "实施" : "发布";
                    string groupMessage;
                    // A failed build shows its message to the user, while a successful build is
                    // only logged and puts nothing on the status bar.
                    if (!WordBridge.BuildDateGroupAtCursor(kind, out groupMessage))
                    {
                        ShowInfo("封面" + kind + "日期", groupMessage);
                        return;
                    }
                    Diag.Log("OnApplyStyle：" + groupMessage);
                    return;
                }

                // 文档里还没有该样式时先尝试安装一次标准样式。
                int styleMissingSeconds;
                string installError;
                // Installation is attempted only when the style lookup fails. A null installError
                // is replaced by an empty string before it is joined into the message.
                if (!StyleExists(doc, requestedStyle))
                {
                    if (!WordBridge.EnsureStandardStyles(doc, true, out styleMissingSeconds, out installError))
                    {
                        ShowInfo("套用格式", "样式「" + requestedStyle + "」尚未安装到当前文档，且自动安装失败。\r\n\r\n" + (installError ?? string.Empty));
                        return;
                    }
                }

                // A successful install is not checked again here, so any remaining problem comes
                // back from this call through labelOrError.
                if (WordBridge.ApplyStyleToSelection(requestedStyle, out labelOrError, out appliedStyle))
                {
                    Diag.Log("OnApplyStyle：已套用 " + appliedStyle);
                    // After a body-like style is applied, the selection's direct formatting is
                    // also normalized.
                    if (!string.IsNullOrEmpty(appliedStyle) && StyleNames.IsBodyLike(appliedStyle))
                        WordBridge.NormalizeSelectionFormatting();
                    // Whenever the applied name differs from the requested one, the status bar
                    // shows the appendix-numbering message.
                    if (!string.IsNullOrEmpty(appliedStyle) && !string.Equals(appliedStyle, requestedStyle, StringComparison.Ordinal))
                        StatusBar("光标在附录内，已按附录编号套用「" + appliedStyle + "」（附录内条文用 A.1、A.1.1 编号）");
                }
                else
                {
                    ShowInfo("套用格式", labelOrError);
                }
            }
            catch (Exception ex)
            {
                ShowError("套用格式", ex);
            }
        }

        /// <summary>文档的样式集合里能按名称取到该样式时返回 true。</summary>
        private static bool StyleExists(dynamic doc, string styleName)
        {
            // Any exception from the Styles indexer, such as an unknown name, counts as the style
            // being absent.
            try { return doc.Styles[styleName] != null; }
            catch { return false; }
        }

        // ② 封面段落设置：读取当前封面段落设置，经对话框确认后写回。
        public void OnCoverParagraph(IRibbonControl control)
        {
            if (GuardBusy("封面段落设置")) return;
            try
            {
                if (WordBridge.ActiveDocument() == null)
                {
                    ShowInfo("封面段落设置", "当前没有打开的文档，请先新建或打开一个标准文件。");
                    return;
                }
                // The current settings become the dialog's starting values. The first-section
                // check tells the dialog whether a rebuild can be offered.
                CoverParagraphSpec current = CoverParagraph.Read();
                bool canRebuild = CoverParagraph.SelectionInFirstSection();
                CoverParagraphSpec spec;
                // If the dialog is cancelled, the method returns without writing anything.
                if (!CoverParagraphForm.Prompt(null, current, canRebuild, out spec)) return;
                string message;
                if (CoverParagraph.Apply(spec, out message)) StatusBar(message);
                else ShowInfo("封面段落设置", message);
            }
            catch (Exception ex)
            {
                ShowError("封面段落设置", ex);
            }
        }

        // ③ 成品骨架：选一种标准类别，用该类别的模板新建一份文件。
        public void OnBuildSkeleton(IRibbonControl control)
        {
            try
            {
                TemplateInfo template = ChooseTemplate(
                    "选择标准类别",
                    "请选择要新建的标准类别。\r\n\r\n" +
                    "选好后直接用该类别模板新建一份文件——封面、目次、前言、正文、附录" +
                    "都已经预置在模板里，你只需要在占位处填写内容，插件不会再往正文里插一遍。\r\n\r\n" +
                    "封面照搬该类模板（标准标志、标准称谓、ICS、CCS、编号、中英文名称、" +
                    "被代替编号、一致性标识、发布/实施日期、发布机构），" +
                    "发布与实施日期已预填今天，点开日期控件即可改，格式不用管。\r\n\r\n" +
                    "文档新建后不加任何保护，可以直接编辑；引言页与参考文献页是可选要素，" +
                    "需要时用「整页生成」里的「生成引言页」「生成参考文献页」单独添加。");
                // A null result means the user cancelled or the pick matched no template, so
                // nothing is built.
                if (template == null) return;
                BuildSkeleton(template);
            }
            catch (Exception ex)
            {
                ShowError("生成失败", ex);
            }
        }

        private static TemplateInfo ChooseTemplate(string title, string prompt)
        {
            TemplateInfo[] all = TemplateLibrary.All;
            string[] names = new string[all.Length];
            // The names and colors arrays share the index order of TemplateLibrary.All, so each
            // option is colored by its own category.
            Color[] colors = new Color[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                names[i] = all[i].DisplayName;
                colors[i] = CategoryColor(all[i].DisplayName);
            }
            string picked;
            picked = AskUserForm.Choose(null, title, prompt, names, colors, 16f, "开始", "取消");
            // A null or empty pick is treated as a cancel.
            if (string.IsNullOrEmpty(picked)) return null;
            // The pick is mapped back to its template by an ordinal DisplayName match. If two
            // templates share a display name, the first one in the list wins.
            foreach (TemplateInfo template in all)
            {
                if (string.Equals(template.DisplayName, picked, StringComparison.Ordinal)) return template;
            }
            return null;
        }

        /// <summary>
        /// The substrings are tested in a fixed order and the first match wins, so a name
        /// containing both 国家 and 行业 is red. A name with no known category gets dark grey.
        /// </summary>
        private static Color CategoryColor(string displayName)
        {
            if (displayName.Contains("国家")) return Color.FromArgb(192, 0, 0);
            if (displayName.Contains("行业")) return Color.FromArgb(31, 78, 121);
            if (displayName.Contains("地方")) return Color.FromArgb(46, 125, 50);
            if (displayName.Contains("团体")) return Color.FromArgb(106, 27, 154);
            if (displayName.Contains("企业")) return Color.FromArgb(197, WaitForDocumentTimeoutSeconds, 17);
            if (displayName.Contains("指导")) return Color.FromArgb(14, 116, 144);
            return Color.FromArgb(60, 60, 60);
        }
    }
}
