/*
 * Runs an end-to-end probe of landscape-page header and page-number handling in the host's Word
 * document. It builds a skeleton from the first template, pads the body, inserts landscape pages,
 * refreshes headers, and checks layout after each stage. Each check helper returns a count that is
 * added to fail, and the whole report builds up in one StringBuilder that is written out tagged
 * PASS or FAIL. The steps must run in this order because each later probe works on the document
 * state the earlier steps left. The run returns early with FAIL when there is no active document
 * or an insertion fails.
 */
namespace GBTHelper.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using GBTHelper.Core;

    internal static partial class LandscapeLab
    {
        public static void Run()
        {
            // ---------- 输出去处 ----------
            // 优先落环境变量指定的目录；没设就落系统临时目录。
            string outDir = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            // If the variable is unset or empty, output falls back to the system temp directory.
            if (string.IsNullOrEmpty(outDir)) outDir = Path.GetTempPath();

            try
            {
                if (!Directory.Exists(outDir)) Directory.CreateDirectory(outDir);
            }
            catch (Exception e)
            {
                // A failure to create the directory is only logged, and the run continues with the
                // same outDir for every later write.
                Diag.Log("LandscapeLab：创建输出目录失败：" + e.Message);
            }

            var R = new StringBuilder();
            int fail = 0;

            try
            {
                Line(R, "=== 横排页书眉页码 · 交替版面探针 ===");
                Line(R, "宿主：" + WordBridge.HostName);
                Line(R, "");

                // ---------- 1. 生成骨架文档 ----------
                Line(R, "第 1 步：生成骨架文档（用户场景）");
                string outPath;
                SkeletonReport skel = null;
                try
                {
                    // Build receives the first template in TemplateLibrary.All. An exception here
                    // is recorded but does not stop the run, because the active-document check
                    // below decides whether to go on.
                    skel = SkeletonBuilder.Build(TemplateLibrary.All[0], out outPath);
                }
                catch (Exception e)
                {
                    Line(R, "  骨架生成抛异常（继续）：" + e.Message);
                }
                if (skel == null) Line(R, "  骨架返回 null");

                // Whether or not the skeleton build succeeded, the probe continues only if the
                // host reports an active document.
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    Line(R, "FAIL 建完骨架拿不到当前文档。");
                    WriteOut(R, outDir, "FAIL");
                    return;
                }

                // ---------- 2. 够长再插一批横排页 ----------
                // 骨架刚建好正文很短，插几张就把整份文档搅乱。所以先把正文
                // 撑到几页，再在尽量靠后的位置插；这样它才像一份「真实文档」。
                int landN = LabInt("GBTHELPER_LAB_LANDSCAPES", 2);
                // LabInt supplies the defaults here: 2 landscape pages and 90 body paragraphs.
                int want = LabInt("GBTHELPER_LAB_PARAS", 90);
                int appended = AppendBodyParagraphs(doc, want);
                Line(R, "  追加正文测试段 " + appended + " 段，当前共 "
                        + PageCount(doc) + " 页");
                Line(R, "  文件编号段存在？" + HasDocumentNumber(doc));
                Line(R, "  计划插入横排页 " + landN + " 张");
                Line(R, "");

                int pages0 = PageCount(doc);
                var pages = new List<int>();
                // Targets start one page before the last, never below page 2, and step back by two
                // so insertions sit near the end without touching each other. With 10 pages and
                // landN 2 this gives pages 9 and 7. With 3 pages, p starts at 2, takes page 2,
                // then drops to 0, and the loop stops after one target.
                int p = Math.Max(2, pages0 - 1);
                for (int i = 0; i < landN && p >= 2; p -= 2, i++)
                {
                    pages.Add(p);
                }
                if (pages.Count < landN)
                {
                    Line(R, "  （文档只有 " + pages0 + " 页，实际能插 " + pages.Count
                            + " 张；要插更多请加大 GBTHELPER_LAB_PARAS）");
                }

                foreach (int page in pages)
                {
                    // Any failed insertion aborts with FAIL, since every later check assumes the
                    // planned landscape sections exist.
                    if (!InsertLandscapeAt(doc, page, R))
                    {
                        WriteOut(R, outDir, "FAIL");
                        return;
                    }
                }

                int filled = FillLandscapeSections(doc);
                Line(R, "  已给 " + filled + " 个横排节写入内容");

                RefreshLandscapeNow(doc, R);
                Line(R, "");
                DumpLayout(doc, R);
                Line(R, "");
                // These checks run before the header refresh, so they record the layout that
                // insertion alone produces.
                fail += CheckBoxes(doc, R, "插入后");
                fail += CheckVerticalNeighbours(doc, R, "插入后");

                // ---------- 3. 刷新书眉（≈ ByDrcBtn_Click 里那串调用）----------
                Line(R, "");
                Line(R, "第 4 步：调用「刷新横排书眉」（功能区按钮同一条代码路径）");
                bool refreshOk = false;
                try
                {
                    string msg;
                    // An exception counts as one failure. A false return is only logged, but it
                    // skips the post-refresh checks below.
                    refreshOk = WordBridge.RefreshLandscapeHeaders(doc, out msg);
                    Line(R, "  返回：" + refreshOk + "；" + (msg ?? "(无消息)"));
                }
                catch (Exception e)
                {
                    Line(R, "  FAIL 刷新抛异常：" + e.Message);
                    fail++;
                }

                if (refreshOk)
                {
                    fail += CheckBoxes(doc, R, "刷新后");
                    fail += CheckVerticalNeighbours(doc, R, "刷新后");
                }

                // ---------- 4. 横排节撑到多页 ----------
                // 往最后一个横排节里写一批段落，让它跨页；跨页后再刷新书眉，
                // 验末页的书眉与页码有没有漏。
                Line(R, "");
                Line(R, "第 5 步：横排节里加一页（等价 Ctrl+Enter），再走保存路径（只补缺）");
                // A result of zero or less means no landscape section was found, which counts as a
                // failure.
                int last = LastLandscapeSection(doc);
                if (last > 0)
                {
                    List<int> before = PagesOf(doc, last);
                    bool added = false;
                    try
                    {
                        // 长到能撑出第二页；否则下面的判断白搭。
                        var sbAdd = new StringBuilder();
                        // Forty-five paragraphs give the section enough text to spill past one
                        // page, which the page-count comparison below depends on.
                        for (int i = 0; i < 45; i++)
                        {
                            sbAdd.Append("横排页续页测试段落 " + (i + 1)
                                    + "：用于把横排节撑到多页，验证末页的书眉与页码不会漏。\r");
                        }
                        int e = InsertionPointInSection(doc, last);
                        // A collapsed range at the insertion point makes setting Text insert the
                        // paragraphs there rather than replace anything.
                        dynamic rg = doc.Range(e, e);
                        rg.Text = sbAdd.ToString();
                        added = true;
                    }
                    catch (Exception e)
                    {
                        Line(R, "  FAIL 往横排节写内容失败：" + e.Message);
                        fail++;
                    }
                    if (added)
                    {
                        List<int> after = PagesOf(doc, last);
                        Line(R, "  横排节 " + last + " 页数：" + before.Count
                                + " → " + after.Count);
                        // If the section's page count did not grow, the cross-page checks are
                        // skipped and no failure is counted.
                        if (after.Count <= before.Count)
                        {
                            Line(R, "  （内容没撑到第二页，本项跳过）");
                        }
                        else
                        {
                            string m;
                            // The return value is ignored here, so only the checks that follow can
                            // add failures.
                            WordBridge.RefreshLandscapeHeaders(doc, out m);
                            Line(R, "  按当前分页重排：" + (m ?? "(无消息)"));
                            fail += CheckBoxes(doc, R, "横排节跨页后");
                            fail += CheckVerticalNeighbours(doc, R, "横排节跨页后");
                        }
                    }
                }
                else
                {
                    Line(R, "  FAIL 找不到横排节");
                    fail++;
                }

                // ---------- 5. 页眉清理、保存路径与检查闭环 ----------
                Line(R, "");
                Line(R, "第 5c 步：横排节页眉里造一个横排标准号，刷新后应被清掉");
                // Each of the following probes returns its own failure count, which is added to
                // the total.
                fail += ProbeHorizontalHeader(doc, R);

                Line(R, "");
                Line(R, "第 5b 步：保存路径「只补缺 + 清多余」");
                fail += ProbeSavePath(doc, R);

                Line(R, "");
                Line(R, "第 5e 步：检查 → 自动修复 → 再检查（必须归零）");
                fail += ProbeCheckFixClosure(doc, R);

                Line(R, "");
                Line(R, "第 5f 步：全文体检能否命中并修好（同一判据）");
                fail += ProbeCheckEngineClosure(doc, R);

                // 落盘：与上面的多节结构一起留存，下次能直接开来看横排页。
                try
                {
                    // The file name carries the time of day to the second, so runs at different
                    // times write different files. A save failure is logged but never counted.
                    string saved = Path.Combine(outDir,
                        "landscape_doc_" + DateTime.Now.ToString("HHmmss") + ".docx");
                    doc.SaveAs2(saved);
                    Line(R, "");
                    Line(R, "  文档已落盘：" + saved);
                }
                catch (Exception e)
                {
                    Line(R, "  落盘失败（可忽略）：" + e.Message);
                }

                Line(R, "");
                // The final tally also decides the PASS or FAIL tag given to WriteOut.
                Line(R, fail == 0 ? "=== 全部通过 ===" : "=== 有 " + fail + " 项失败 ===");
                WriteOut(R, outDir, fail == 0 ? "PASS" : "FAIL");
            }
            catch (Exception e)
            {
                // Appending the whole exception, not just its message, keeps the stack trace in
                // the report. The run is tagged FAIL regardless of the count so far.
                Line(R, "探针自身异常：" + e);
                WriteOut(R, outDir, "FAIL");
            }
        }
    }
}
