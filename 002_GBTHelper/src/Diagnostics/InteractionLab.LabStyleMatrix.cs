/*
 * Builds a document skeleton from the "national" template, or the first library template, then
 * calls MatrixOne over a fixed list of style names, first for the body and then in four annex
 * passes, appending each outcome to the shared report. Every call works on the active document of
 * the Word application as it stands after the skeleton build. Each annex pass after the first
 * inserts a new annex page before styling, and a failed insertion is logged without stopping the
 * run. The result is saved to outDir, and save errors go to the report instead of being thrown.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>
        /// 样式 × 标题等级 × 附录 全矩阵实验：先生成骨架，在正文与最多 4 个附录中
        /// 逐一应用各样式（含编号与不编号两类），存盘供对账。
        /// </summary>
        private static void LabStyleMatrix(StringBuilder report, string outDir)
        {
            dynamic wordApp = Core.WordBridge.Application;

            string err;
            // A null from Find falls back to the first library template; a null from Build ends
            // the lab with the error text in the report.
            if (SkeletonBuilder.Build(TemplateLibrary.Find("national") ?? TemplateLibrary.All[0],
                out err) == null)
            {
                report.AppendLine("[matrix] 骨架生成失败：" + err);
                return;
            }

            // Read only after Build returns, so all later styling targets whatever document Word
            // then has active.
            dynamic doc = wordApp.ActiveDocument;

            string[] levels = { "一级", "二级", "三级", "四级", "五级" };

            report.AppendLine("[matrix] ==== 正文 ====");
            // In the body section the last boolean passed to MatrixOne is true; the annex passes
            // call the same heading styles with false.
            MatrixOne(report, doc, "GBalritro_章标题", "章", true, true);
            for (int k = 0; k < levels.Length; k++)
                MatrixOne(report, doc, "GBalritro_" + levels[k] + "条标题",
                    levels[k] + "条", true, true);
            for (int k = 0; k < levels.Length; k++)
                MatrixOne(report, doc, "GBalritro_" + levels[k] + "无标题",
                    levels[k] + "无标题", true, true);
            MatrixOne(report, doc, "GBalritro_标准正文", "段", false, true);
            MatrixOne(report, doc, "GBalritro_标准正文", "标准正文", false, true);
            MatrixOne(report, doc, "GBalritro_一级项", "一级项", false, true);
            MatrixOne(report, doc, "GBalritro_二级项", "二级项", false, true);
            MatrixOne(report, doc, "GBalritro_三级项", "三级项", false, true);
            MatrixOne(report, doc, "GBalritro_正文公式", "正文公式", false, true);
            MatrixOne(report, doc, "GBalritro_公式后的破折号", "公式后的破折号", false, true);
            MatrixOne(report, doc, "GBalritro_条文脚注", "条文脚注", false, true);
            MatrixOne(report, doc, "GBalritro_脚注内容", "脚注内容", false, true);
            MatrixOne(report, doc, "GBalritro_图表脚注", "图表脚注", false, true);
            // This and the annex counterpart are the only calls that pass a seventh argument.
            MatrixOne(report, doc, "GBalritro_图表脚注内容", "图表脚注内容（字符）",
                false, true, true);
            MatrixOne(report, doc, "GBalritro_英文图表脚注", "英文图表脚注", false, true);

            // Pass 0 inserts no page and styles the document as built; passes 1 to 3 each insert
            // one annex page first.
            for (int app = 0; app < 4; app++)
            {
                if (app > 0)
                {
                    string err2;
                    bool ok = SkeletonBuilder.InsertPage(doc, "annex", null, out err2);
                    report.AppendLine("[matrix] 追加第 " + (app + 1) + " 个附录 → " +
                        (ok ? "成功" : "失败：" + err2));
                }
                // Letters run A to D; for example app = 2 gives 'A' + 2 = 'C', so the header reads
                // 附录C.
                string gName = "附录" + (char)('A' + app);
                report.AppendLine("[matrix] ==== " + gName + " ====");
                MatrixOne(report, doc, "GBalritro_章标题", "章", true, false);
                for (int k = 0; k < levels.Length; k++)
                    MatrixOne(report, doc, "GBalritro_" + levels[k] + "条标题",
                        levels[k] + "条", true, false);
                for (int k = 0; k < levels.Length; k++)
                    MatrixOne(report, doc, "GBalritro_" + levels[k] + "无标题",
                        levels[k] + "无标题", true, false);
                // The formula style is switched to the annex variant here, and the body-only
                // styles such as the dash after formulas are left out.
                MatrixOne(report, doc, "GBalritro_附录公式", "附录公式",
                    false, false);
                MatrixOne(report, doc, "GBalritro_标准正文", "段", false, false);
                MatrixOne(report, doc, "GBalritro_一级项", "一级项", false, false);
                MatrixOne(report, doc, "GBalritro_二级项", "二级项", false, false);
                MatrixOne(report, doc, "GBalritro_三级项", "三级项", false, false);
                MatrixOne(report, doc, "GBalritro_条文脚注", "条文脚注", false, false);
                MatrixOne(report, doc, "GBalritro_脚注内容", "脚注内容", false, false);
                MatrixOne(report, doc, "GBalritro_图表脚注", "图表脚注", false, false);
                MatrixOne(report, doc, "GBalritro_图表脚注内容", "图表脚注内容（字符）",
                    false, false, true);
            }

            try
            {
                // 16 is the Word object model's default document format constant, so the file is
                // written as .docx.
                doc.SaveAs2(System.IO.Path.Combine(outDir, "lab_stylematrix.docx"),
                    16);
                report.AppendLine("[matrix] 已存: " + System.IO.Path.Combine(outDir,
                    "lab_stylematrix.docx"));
            }
            catch (Exception saveEx)
            {
                report.AppendLine("[matrix] 存盘失败：" + saveEx.Message);
            }
        }
    }
}
