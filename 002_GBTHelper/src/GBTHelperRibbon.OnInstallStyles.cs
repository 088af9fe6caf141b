/*
 * Ribbon callbacks for a Word add-in that install the standard style set, insert a generated page,
 * insert a landscape section and refresh landscape headers in the active document. Each callback
 * fetches the active document, shows a notice and stops if there is none, hands the work to
 * WordBridge or SkeletonBuilder, and reports the outcome in a dialog or the status bar. Exceptions
 * are caught and passed to ShowError under the action's title. All callbacks except style
 * installation first ask GuardBusy and return at once if it answers true. Page generation also
 * ensures the style set before inserting.
 */
using System;
using GBTHelper.Core;
using Microsoft.Office.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        public void OnInstallStyles(IRibbonControl control)
        {
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("安装样式库", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                // The count is taken before installing so the report can say how many styles were
                // added; for example 3 before and 10 after reports 7 added.
                int before = WordBridge.CountStandardStyles(doc);
                int after;
                string message;
                if (WordBridge.EnsureStandardStyles(doc, out after, out message))
                {
                    int added = after - before;
                    string detail;
                    // With nothing added, the "already up to date" text needs at least one style
                    // before the call. The last branch covers a count that was zero before and is
                    // still zero, or a count that dropped.
                    if (added > 0)
                    {
                        detail = "本次补上 " + added.ToString() + " 个「GBalritro_*」样式（" + before.ToString() + " → " + after.ToString() + " 个）。\r\n\r\n";
                    }
                    else if (after >= before && before > 0)
                    {
                        detail = "样式库已是最新（共 " + after.ToString() + " 个「GBalritro_*」样式），无需再安装。\r\n\r\n";
                    }
                    else
                    {
                        detail = "当前「GBalritro_*」样式 " + after.ToString() + " 个。\r\n\r\n";
                    }
                    ShowInfo("安装样式库", "样式库安装完成。\r\n\r\n" + detail + "现在可以用「选段套格式」的各个菜单，把选中段落设为章标题、条标题、列项、图表标题等规定格式。");
                }
                else
                {
                    // On failure, EnsureStandardStyles' own message is shown unchanged.
                    ShowInfo("安装样式库", message);
                }
            }
            catch (Exception ex)
            {
                ShowError("安装样式库", ex);
            }
        }

        public void OnBuildPage(IRibbonControl control)
        {
            // When GuardBusy returns true, the callback exits without touching the document.
            if (GuardBusy("生成页面"))
            {
                return;
            }
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("生成页面", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                // The control's Tag selects the page kind. A null control gives a null kind, which
                // PageKindLabel maps to the generic title.
                string kind = control != null ? control.Tag : null;
                string label = PageKindLabel(kind);
                TemplateInfo template = null;
                // Only the cover needs a template. Cancelling the chooser (null) returns before
                // styles or content are changed; other kinds pass a null template.
                if (string.Equals((kind ?? string.Empty).Trim(), "cover", StringComparison.OrdinalIgnoreCase))
                {
                    template = ChooseTemplate("生成封面页", "封面在六类标准里版式不同，请选择本次封面按哪一类标准的模板生成。\r\n\r\n插件会把该类模板的封面整块照搬过来：标准标志、标准称谓、ICS、CCS、标准编号、被代替编号、中英文名称、一致性程度、发布/实施日期、发布机构，与「按模板新建」出来的封面完全一样。");
                    if (template == null)
                    {
                        return;
                    }
                }
                int styleCount;
                string styleMessage;
                // The success flag and message from style installation are ignored here; only the
                // style count reaches the log line.
                WordBridge.EnsureStandardStyles(doc, out styleCount, out styleMessage);
                string message;
                bool ok = SkeletonBuilder.InsertPage(doc, kind, template, out message);
                Diag.Log(string.Format("OnBuildPage：{0} → {1}（样式 {2} 个）", label, ok ? "成功" : "失败", styleCount));
                if (!ok)
                {
                    // A null failure message falls back to a generic "generation failed" text.
                    ShowInfo(label, message ?? "生成失败。");
                    return;
                }
                ShowInfo(label, message + "\r\n\r\n需要你填数据的位置标成「×××」（GB/T 1.1 官方示例的惯例写法）；发布/实施日期按 GB/T 1.1 封面格式（YYYY-MM-DD）做成日期选择器，可直接挑日期。");
            }
            catch (Exception ex)
            {
                ShowError("生成页面", ex);
            }
        }

        public void OnInsertLandscape(IRibbonControl control)
        {
            if (GuardBusy("横向页面"))
            {
                return;
            }
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("横向页面", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                string message;
                if (WordBridge.InsertLandscapeSection(doc, out message))
                {
                    ShowInfo("横向页面", "已在光标位置插入一个横向页面（A4 横排分节），其后自动恢复纵向。\r\n\r\n把表格或插图放进这一节即可，不需要横向版面时删除该分节符即可撤销。");
                }
                else
                {
                    ShowInfo("横向页面", message);
                }
            }
            catch (Exception ex)
            {
                ShowError("横向页面", ex);
            }
        }

        public void OnRefreshLandscape(IRibbonControl control)
        {
            if (GuardBusy("刷新横排书眉"))
            {
                return;
            }
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("刷新横排书眉", "当前没有打开的文档。");
                    return;
                }
                string message;
                if (WordBridge.RefreshLandscapeHeaders(doc, out message))
                {
                    // Success is reported quietly in the status bar, while failure opens a dialog.
                    StatusBar(message);
                }
                else
                {
                    ShowInfo("刷新横排书眉", message);
                }
            }
            catch (Exception ex)
            {
                ShowError("刷新横排书眉", ex);
            }
        }

        // 生成页面各种类的显示名，用作弹窗标题与提示文案。
        private static string PageKindLabel(string kind)
        {
            // The kind is trimmed and lower-cased before matching the first entry of each
            // PageKinds pair, so " Cover " matches "cover" and returns that pair's second entry. A
            // null kind or one with no match gets the generic title.
            string k = (kind ?? string.Empty).Trim().ToLowerInvariant();
            foreach (string[] p in SkeletonBuilder.PageKinds)
            {
                if (p[0] == k) return p[1];
            }
            return "生成页面";
        }
    }
}
