/*
 * Runs a formula-renumbering pass on one Word document and writes a pass or fail receipt. The
 * source path, the receipt path and the save path come from environment variables. The document is
 * opened through WordBridge, and its formulas are renumbered inside an edit gate. The code then
 * counts the formula paragraphs, saves a copy and exports a PDF. Every outcome ends in Finish, and
 * log lines are collected in one StringBuilder that is also mirrored to Diag.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
  /// <summary>
  /// 公式编号的 VSTO 侧实验：由环境变量指定源文档，重编号后另存并导出 PDF，结果写入回执文件。
  /// </summary>
  internal static class FormulaDocLab {

    public static void Run() {
      string outPath = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
      string docPath = Environment.GetEnvironmentVariable("GBTHELPER_FORMULA_DOC");
      string savePath = Environment.GetEnvironmentVariable("GBTHELPER_FORMULA_OUT");

      StringBuilder log = new StringBuilder();
      try {
        Log(log, "FormulaDocLab：源文件=" + (docPath ?? "<未设置>"));

        // Inputs are checked before Word is touched, so a missing source file gives FAIL without
        // opening any document.
        if (string.IsNullOrEmpty(docPath) || !File.Exists(docPath)) {
          Finish(log, outPath, "FAIL", "GBTHELPER_FORMULA_DOC 未指向存在的文件");
          return;
        }
        // Example: C:\a\spec.docx gives C:\a\spec-numbered.docx. The temp folder is used when
        // GetDirectoryName returns null, as it does for a root path.
        if (string.IsNullOrEmpty(savePath)) {
          savePath = Path.Combine(Path.GetDirectoryName(docPath) ?? Path.GetTempPath(),
              Path.GetFileNameWithoutExtension(docPath) + "-numbered.docx");
        }

        dynamic word = WordBridge.Application;
        if (word == null) { Finish(log, outPath, "FAIL", "取不到 Word.Application"); return; }

        dynamic doc = word.Documents.Open(docPath);
        try {
          int paraCount = Convert.ToInt32(doc.Paragraphs.Count);
          Log(log, "段落数=" + paraCount);

          int formulaParas = 0;

          // The gate covers renumbering, counting, saving and export. Early returns inside it
          // still dispose the gate and reach the finally that closes the document.
          using (dynamic gate = WordBridge.EditGate(doc)) {
            string detail = null;
            bool ran = WordBridge.RenumberFormulasForTest(doc, 1, out detail);
            Log(log, "重编号返回=" + ran + "；" + (detail ?? string.Empty));
            // Returning here skips the save and export, so a failed renumbering leaves no output
            // copy.
            if (!ran) {
              // 失败时把逐段诊断写进回执
              DiagnoseFormulaParagraphs(doc, log);
              Finish(log, outPath, "FAIL", detail);
              return;
            }

            // 统计公式样式且含 OMath 的段落
            for (int p = 1; p <= Convert.ToInt32(doc.Paragraphs.Count); p++) {
              try {
                dynamic pR = doc.Paragraphs[p].Range;
                string style = Convert.ToString(pR.Style.NameLocal) ?? string.Empty;
                if (Convert.ToInt32(pR.OMaths.Count) > 0 &&
                    System.Text.RegularExpressions.Regex.IsMatch(style, "公式", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                  formulaParas++;
                }
              } catch { }
            }

            // 另存为新文档并导出 PDF
            if (File.Exists(savePath)) File.Delete(savePath);
            doc.SaveAs(savePath);
            // The PDF sits beside the saved copy, for example spec-numbered.docx gives
            // spec-numbered.pdf.
            string exported = Path.ChangeExtension(savePath, ".pdf");
            if (File.Exists(exported)) File.Delete(exported);
            doc.ExportAsFixedFormat(exported, 17, false, 0, 0, 1, 0, false, true, 0, false, true, false);   // wdExportFormatPDF = 17
            Log(log, "已另存=" + savePath);
            Log(log, "已导出=" + exported);
          }
          Log(log, "公式段=" + formulaParas + "；XML 中编号域与书签位置由 run_formula_doc.py 复核");
          Finish(log, outPath, "PASS", "公式段=" + formulaParas + "；重编号已完成并另存");
        }
        finally { try { doc.Close(true); } catch { } }
      }
      catch (Exception ex) {
        // A COM error or any other exception ends as FAIL with its message. The document has
        // already been closed by the inner finally.
        Log(log, "异常：" + ex);
        Finish(log, outPath, "FAIL", ex.Message);
      }
    }

    /// <summary>对公式样式段检查 OMaths 与 XML 中的 m:oMath 是否一致，异常段最多打 12 行。</summary>
    static void DiagnoseFormulaParagraphs(dynamic doc, StringBuilder log) {
      int n = 0;
      int styled = 0;
      for (int p = 1; p <= Convert.ToInt32(doc.Paragraphs.Count); p++) {
        dynamic pR = null;
        string style = string.Empty;
        string err = null;
        try {
          pR = doc.Paragraphs[p].Range;
          style = Convert.ToString(pR.Style.NameLocal) ?? string.Empty;
        }
        catch (Exception ex) { err = ex.Message; }
        if (err != null) { if (n++ < 12) { Log(log, "  [诊断] 第 " + p + " 段 读样式失败：" + err); } continue; }
        if (System.Text.RegularExpressions.Regex.IsMatch(style, "公式", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
          styled++;
          string xml = string.Empty; string xmlErr = null;
          try { xml = Convert.ToString(pR.WordOpenXML) ?? string.Empty; }
          catch (Exception ex) { xmlErr = ex.Message; }
          int omCount = 0;
          try { omCount = Convert.ToInt32(pR.OMaths.Count); } catch { }
          // The pattern needs a space or ">" after "<m:oMath", so "<m:oMathPara" alone does not
          // match.
          bool hasOMl = System.Text.RegularExpressions.Regex.IsMatch(xml, "<m:oMath[ >]",
                  System.Text.RegularExpressions.RegexOptions.IgnoreCase);
          string preview = Convert.ToString(pR.Text) ?? string.Empty;
          if ((omCount > 0 && !hasOMl) || xmlErr != null || p == 347) {
            if (n++ < 12) {
              Log(log, "  [诊断] 第 " + p + " 段 样式=" + style + " OMaths=" + omCount + " XML=" + xml.Length +
                  " XML错误=" + (xmlErr ?? "无") + " 文本=" + preview.Replace("\r", "\\r").Replace("\t", "\\t"));
            }
          }
        }
      }
      Log(log, "  [诊断] 公式样式段=" + styled + "；OMath 有对象但 XML 无 m:oMath 的段=" + n);
    }

    static void Log(StringBuilder log, string line) {
      log.AppendLine(line);
      Diag.Log("FormulaDocLab：" + line);
    }

    /// <summary>
    /// The receipt is written as UTF-8 with a BOM, then a ".done" file holding only the verdict.
    /// Because ".done" is written last, the receipt is complete once it exists. With no path,
    /// nothing is written, and write errors reach only Diag.
    /// </summary>
    static void Finish(StringBuilder log, string path, string verdict, string detail) {
      Log(log, "结果=" + verdict + "；" + (detail ?? string.Empty));
      string text = log.ToString();
      try {
        if (!string.IsNullOrEmpty(path)) {
          File.WriteAllText(path, text, new UTF8Encoding(true));
          File.WriteAllText(path + ".done", verdict, Encoding.ASCII);
        }
      } catch (Exception ex) { Diag.Log("FormulaDocLab：写结果失败：" + ex.Message); }
    }
  }
}
