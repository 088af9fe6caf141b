/*
 * Helpers for a diagnostic pass that clicks ribbon buttons in a Word add-in. It holds the button
 * texts to prefer when a dialog appears, with a narrower set for the save-as-standard-name dialog,
 * and a record of one ribbon control. It can write a test name into the cover's file-name
 * paragraph, count files in an output folder, and rank each button action so the buttons are
 * clicked in a fixed order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class AllButtonsLab
    {
        /// <summary>对话框里优先点击的按钮文字。</summary>
        private static readonly string[] PreferredButtons =
        {
            "开始", "导出", "保存并关闭", "确定", "是", "OK", "安装", "完成", "关闭"
        };

        /// <summary>另存为标准名称时对话框里可以点的按钮文字。</summary>
        private static readonly string[] SaveDialogSafe =
            { "开始", "确定", "是", "OK", "关闭" };

        /// <summary>功能区上的一个控件。</summary>
        private sealed class Ctrl
        {
            public string Kind;
            public string Id;
            public string Label;
            public string Action;
            public string Tag;
            public int    Children;
        }

        /// <summary>
        /// 按样式名找到封面的文件名称段落，把它的文字（不含段落标记）换成测试用的标准名称。
        /// 返回描述结果的文字。
        /// </summary>
        private static string FillStandardName(dynamic doc)
        {
            try
            {
                // The returned number is used as the 1-based index into doc.Paragraphs; zero or
                // negative means no paragraph has that style.
                int count = WordBridge.FindParagraphByStyleName(doc, "GBalritro_文件名称");
                if (count <= 0) return "（封面没有文件名称行）";

                dynamic p     = doc.Paragraphs[count];
                int     start = Convert.ToInt32(p.Range.Start);
                // Subtracting 1 leaves out the paragraph mark. With Start 100 and End 120,
                // characters 100–119 are replaced and the mark stays. An empty paragraph (End 101)
                // gives end 100, which returns early.
                int     end   = Convert.ToInt32(p.Range.End) - 1;
                if (end <= start) return "（文件名称行为空）";
                doc.Range(start, end).Text = "测试标准名称 GB/T 99999—2026";
                return "（已给封面填名称）";
            }
            catch (Exception ex)
            {
                // The failure is logged and returned as text rather than thrown, so the caller can
                // keep going.
                Diag.Log("allbuttons：填写标准名称失败 —— " + ex.Message);
                return "（填名称失败：" + ex.Message + "）";
            }
        }

        /// <summary>统计目录下符合模式的文件数；目录不存在或出错时返回 0。</summary>
        private static int CountFiles(string dir, string pattern)
        {
            // A missing folder and a failed listing both return 0, so a 0 alone does not show
            // which happened.
            try { return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).Length : 0; }
            catch (Exception ex) { Diag.Log("allbuttons：统计文件失败 —— " + ex.Message); return 0; }
        }

        /// <summary>按钮动作的点击顺序，数字小的先点。</summary>
        private static int Rank(string action)
        {
            // Gaps between ranks group related actions. Any unlisted action gets 75, so it runs
            // after OnInsertEndLine (70) and before OnFullCheck (80). OnBuildSkeleton runs last at
            // 99.
            switch (action)
            {
                case "OnBuildPage":             return 10;
                case "OnDeletePage":            return 20;
                case "OnInsertLandscape":       return 30;
                case "OnSaveAsStandardName":    return 40;
                case "OnTableFix":              return 50;
                case "OnTableContinue":         return 51;
                case "OnTableSplit":            return 52;
                case "OnInsertTableFootnote":   return 53;
                case "OnInsertFormulaNumber":   return 60;
                case "OnUpdateFormulaReferences": return 61;
                case "OnInsertShizhong":        return 62;
                case "OnInsertEndLine":         return 70;
                case "OnFullCheck":             return 80;
                case "OnShowIssueList":         return 81;
                case "OnExportReport":          return 82;
                case "OnOpenSettings":          return 90;
                case "OnProbeHost":             return 91;
                case "OnOpenGuide":             return 92;
                case "OnAbout":                 return 93;
                case "OnInstallStyles":         return 94;
                case "OnBuildSkeleton":         return 99;
                default:                        return 75;
            }
        }
    }
}
