/*
 * Builds a read-only report on the landscape pages of a Word document, with one LandscapePageState
 * per page, by comparing the page numbers of named rotated boxes against the pages of each
 * landscape section. The method first collects the landscape section indexes, then forces
 * repagination, then checks for the document-number paragraph, then maps box anchors to page
 * numbers. Each failure along the way is logged and skipped, not raised, so the caller may get a
 * partial or empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using GBTHelper.Core;
using WordApp = Microsoft.Office.Interop.Word.Application;
using WordVersionHelper = Microsoft.Office.Interop.Word.Version;
using WordDocument = Microsoft.Office.Interop.Word.Document;
using WordRange = Microsoft.Office.Interop.Word.Range;
using WordParagraph = Microsoft.Office.Interop.Word.Paragraph;
using Office = Microsoft.Office.Core;
using WordRectangle = Microsoft.Office.Interop.Word.Rectangle;
using WdPageOrientation = Microsoft.Office.Interop.Word.WdOrientation;
using WdInformation = Microsoft.Office.Interop.Word.WdInformation;
using Microsoft.Win32;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 只读：评估横排版式页的书眉页脚情况 —— 横排节里取得到锚点的每一页一项：
        /// 需不需要书眉（文档里有文件编号段时需要）、有没有书眉横排框，
        /// 需不需要页脚（总是需要）、有没有页脚横排框。横排框按名称识别：
        /// 以 RotatedBoxPrefix 开头，后接"眉"的算书眉框，其余算页脚框。
        /// 评估前先强制重排一次。文档上没有任何横排版式节时直接返回空表。
        /// </summary>
        internal static List<LandscapePageState> EvaluateLandscapePages(dynamic doc)
        {
            var result = new List<LandscapePageState>();
            // A null document returns the empty list rather than throwing.
            if (doc == null) return result;
            try
            {
                // 1) 文档里有几个横排版式的节（按 section 顺序）
                List<int> landscapeSections = new List<int>();
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                int sectionCount = (int)doc.Sections.Count;
                for (int i = 1; i <= sectionCount; i++)
                {
                    try
                    {
                        dynamic oPageSetup = doc.Sections[i].PageSetup;
                        // The orientation comes back through dynamic COM, so it is converted to an
                        // int before it is compared with the enum value.
                        if ((int)Convert.ToInt32(oPageSetup.Orientation) ==
                            (int)WdPageOrientation.wdOrientLandscape)
                            landscapeSections.Add(i);
                    }
                    catch (Exception e)
                    {
                        // A section whose orientation cannot be read is logged and left out of the
                        // landscape list.
                        Diag.Log("WordBridge：读第 " + i + " 节取向失败：" + e.Message);
                    }
                }
                if (landscapeSections.Count == 0) return result;

                // 2) 强制重排，让后面读到的页码可靠
                ForceRepaginate(doc, "评估横排页书眉页码");

                // 3) 文档里有没有文件编号段（有则横排页需要书眉）
                bool hasPageField = false;
                try
                {
                    // Only a positive return from FindParagraph counts as finding the paragraph;
                    // on an exception the flag stays false, so NeedHeader is false on every page.
                    hasPageField = FindParagraph(doc, "GBalritro_文件编号", null) > 0;
                }
                catch (Exception e)
                {
                    Diag.Log("WordBridge：评估时查文件编号段失败：" + e.Message);
                }

                // 4) 横排框所在页（按锚点取页码）及其眉/脚属性
                var headerBoxPages = new Dictionary<int, bool>();
                var footerBoxPages = new Dictionary<int, bool>();
                try
                {
                    dynamic shapes = doc.Shapes;
                    int shapeCount = (int)shapes.Count;
                    for (int k = 1; k <= shapeCount; k++)
                    {
                        try
                        {
                            // A null shape name becomes an empty string, so the prefix test below
                            // cannot fail on null.
                            string sName = (string)Convert.ToString(shapes[k].Name) ?? string.Empty;
                            if (!sName.StartsWith(RotatedBoxPrefix, StringComparison.Ordinal))
                                continue;
                            // Only the text after the prefix is checked. For example, a box named
                            // with the prefix followed by "眉" is a header box, and any other
                            // suffix makes it a footer box.
                            bool isHeader = sName.Substring(RotatedBoxPrefix.Length).StartsWith("眉", StringComparison.Ordinal);
                            int anchor = Convert.ToInt32(shapes[k].Anchor.Information(
                                (int)WdInformation.wdActiveEndPageNumber));
                            // A page number of zero or less cannot match a page, so the box is
                            // ignored.
                            if (anchor <= 0) continue;
                            // The dictionaries act as page sets. Several boxes on one page just
                            // set the same key again. A header box anchored on page 5 makes
                            // HasHeader true for page 5.
                            if (isHeader) headerBoxPages[anchor] = true; else footerBoxPages[anchor] = true;
                        }
                        catch (Exception e)
                        {
                            Diag.Log("WordBridge：读某个横排框失败（跳过）：" + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    // If listing the shapes fails, the sets keep whatever was collected so far,
                    // and the missing pages report no box.
                    Diag.Log("WordBridge：清点横排框失败：" + e.Message);
                }

                // 5) 逐个横排节、逐页评估
                foreach (int sectionIdx in landscapeSections)
                {
                    dynamic section = doc.Sections[sectionIdx];
                    foreach (dynamic pageRange in PagesOfSection(doc, sectionIdx, section))
                    {
                        // Each item from PagesOfSection is cast straight to a page number.
                        int pageNo = (int)pageRange;
                        object oid = null;
                        if (!TryPageAnchorQuiet(doc, pageNo, out oid)) continue; // 本页取不到锚点，跳过
                        LandscapePageState info = new LandscapePageState();
                        info.SectionIndex = sectionIdx;
                        info.PageNo = pageNo;
                        info.NeedHeader = hasPageField;
                        info.HasHeader = headerBoxPages.ContainsKey(pageNo);
                        // A footer is always required, so HasFooter alone decides whether the
                        // footer is in place.
                        info.NeedFooter = true;
                        info.HasFooter = footerBoxPages.ContainsKey(pageNo);
                        result.Add(info);
                    }
                }
            }
            catch (Exception e)
            {
                // An outer failure is treated as no problem, and the pages already added are still
                // returned.
                Diag.Log("WordBridge：评估横排页书眉页码失败（按无问题处理）：" + e.Message);
            }
            return result;
        }
    }
}
