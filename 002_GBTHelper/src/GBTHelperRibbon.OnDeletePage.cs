/*
 * Deletes one front- or back-matter page of the active Word document, with the page kind taken
 * from the clicked ribbon control's Tag. For annexes, it first settles which annex to delete,
 * asking the user when there is more than one. SkeletonBuilder then describes the target so the
 * user can confirm it. After confirmation, the matching SkeletonBuilder delete method runs and its
 * message is shown. Any exception is caught and reported as an error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Ui;
using Microsoft.Office.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon
    {
        /// <summary>
        /// 删除页面：按「目录 / 前言 / 引言 / 附录 / 参考文献 / 索引」删掉对应整页内容。
        /// 附录有多个，若文档里不止一个会先弹窗让作者选；其余五种都是单页、不必选。
        /// </summary>
        public void OnDeletePage(IRibbonControl control)
        {
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("删除页面", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }

                // A null control gives a null kind, which reaches the switch's default branch as
                // unrecognized if DescribePageDeletion accepts it.
                string kind = control != null ? control.Tag : null;
                string what = DeletePageKindLabel(kind);
                // Stays 0 for every kind except annex, but is still passed to
                // DescribePageDeletion.
                int annexInstr = 0;

                if (string.Equals(kind, "annex", StringComparison.Ordinal))
                {
                    List<SkeletonBuilder.AnnexMarkInfo> annexes = SkeletonBuilder.ListAnnexMarks(doc);
                    if (annexes.Count == 0)
                    {
                        ShowInfo(what, "文档里没有找到附录页（没有「附录标识」段落）。");
                        return;
                    }

                    // With exactly one annex there is nothing to choose, so it is used without a
                    // dialog.
                    if (annexes.Count == 1)
                    {
                        annexInstr = annexes[0].Index;
                    }
                    else
                    {
                        // Each annex Index is compared with this value to mark the annex holding
                        // the cursor; if none matches, no entry gets the marker.
                        int cursor = SkeletonBuilder.FindAnnexMarkNearCursor(doc);
                        var entries = new string[annexes.Count];
                        for (int k = 0; k < annexes.Count; k++)
                            entries[k] = annexes[k].Display + (annexes[k].Index == cursor ? "（光标所在）" : string.Empty);

                        string choice = AskUserForm.Choose(null, "删除附录页",
                            "这份文件有 " + annexes.Count + " 个附录。\r\n请选择要删除的是哪一个（带「光标所在」的是当前光标位置）：", entries);
                        if (string.IsNullOrEmpty(choice))
                        {
                            Diag.Log("OnDeletePage：作者取消了选择附录");
                            return;
                        }

                        // Entries parallel annexes, so the chosen string's position picks the
                        // annex; if two Display strings are identical, IndexOf returns the first.
                        int si = Array.IndexOf(entries, choice);
                        if (si < 0)
                        {
                            ShowInfo(what, "没有识别出选择的附录，已取消删除。");
                            return;
                        }
                        annexInstr = annexes[si].Index;
                    }
                }

                string label;
                string scope;
                // Runs before confirmation so the dialog can show exactly what will go; false
                // means the page is not in the document.
                if (!SkeletonBuilder.DescribePageDeletion(doc, kind, annexInstr, out label, out scope))
                {
                    ShowInfo(what, "没有找到要删除的" + what + "（可能已经删掉了）。");
                    return;
                }

                string warn = string.Equals(kind, "annex", StringComparison.Ordinal)
                    ? "\r\n\r\n注意：删掉这个附录后，后面的附录会自动前移一位（附录标识自动重排），但其中的表、图编号要重新点「表编号」才会跟着改。"
                    : string.Empty;
                // Button2 (No) is the default, so pressing Enter does not delete.
                DialogResult confirm = MessageBox.Show(
                    "将要删除：" + label + "\r\n删除范围：" + scope + warn + "\r\n\r\n删除后无法自动恢复，确定删除吗？",
                    "GBTHelper — " + what, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (confirm != DialogResult.Yes)
                {
                    Diag.Log("OnDeletePage：作者取消了删除" + what);
                    return;
                }

                bool ok;
                string message;
                // A null kind is mapped to an empty string so it falls to default.
                switch (kind ?? string.Empty)
                {
                    case "toc":          ok = SkeletonBuilder.DeleteTocPage(doc, out message);          break;
                    case "foreword":     ok = SkeletonBuilder.DeleteForewordPage(doc, out message);     break;
                    case "intro":        ok = SkeletonBuilder.DeleteIntroPage(doc, out message);        break;
                    case "annex":        ok = SkeletonBuilder.DeleteAnnexPage(doc, annexInstr, out message); break;
                    case "bibliography": ok = SkeletonBuilder.DeleteBibliographyPage(doc, out message); break;
                    case "index":        ok = SkeletonBuilder.DeleteIndexPage(doc, out message);        break;
                    default:
                        ok = false;
                        message = "未识别的页面类型：" + kind;
                        break;
                }

                Diag.Log(string.Format("OnDeletePage：{0} → {1}", what, ok ? "成功" : "失败"));
                if (!ok)
                {
                    // Supplies generic text when the delete method leaves message null.
                    ShowInfo(what, message ?? "删除失败。");
                    return;
                }

                // On success the builder's message is shown as-is, including when it is null.
                ShowInfo(what, message);
            }
            catch (Exception ex)
            {
                ShowError("删除页面", ex);
            }
        }
    }
}
