/*
 * Exports a check report's issues as a landscape Word table plus a plain-text copy beside it.
 * ExportTo rejects empty input, turns off the host's screen updating, and has BuildWordReport
 * create, fill and save a new document through late-bound COM calls. If that build throws,
 * documents opened since the export began are closed unsaved. The .txt file is written last and is
 * optional: its failure only clears textPath, while the Word path is still returned.
 */
namespace GBTHelper.Reporting;

using System;
using System.IO;
using System.Linq;
using System.Text;
using GBTHelper.Core;
using GBTHelper.Rules;

internal static class ReportExporter {
  const int FlagColorError = 0xC0;
  const int FlagColorWarning = 0x00C0FF;

  /// <summary>
  /// Uses a generated file name and leaves the company, standard name and number empty, so they
  /// show as blanks in the output.
  /// </summary>
  public static string? Export(CheckReport report, out string? error, out string? textPath) {
    var path = ExportNaming.Build(report?.FileName, "修改意见表", ".docx");
    return ExportTo(report, path, null, null, null, out error, out textPath);
  }

  public static string? ExportTo(
      CheckReport report, string path,
      string? companyName, string? standardName, string? standardNumber,
      out string? error, out string? textPath) {
    // Both out values are cleared first, so every early return leaves them null.
    error = null;
    textPath = null;
    if (report is null) { error = "没有可导出的体检结果，请先执行「全文体检」。"; return null; }
    if (report.Issues.Count == 0) { error = "本次体检未发现问题，无需导出修改意见表。"; return null; }

    // -1 means the document count is unknown, which makes CloseOrphanDocuments do nothing.
    var docsBefore = -1;
    object? app = WordBridge.Application;
    var wasVisible = true;
    var restoreVisibility = false;
    try {
      if (app is not null) {
        docsBefore = (int)((dynamic)app).Documents.Count;
        wasVisible = (bool)((dynamic)app).ScreenUpdating;
        // Set before ScreenUpdating is changed, so the finally block restores it only if the old
        // value was actually read.
        restoreVisibility = true;
        ((dynamic)app).ScreenUpdating = false;
      }
    } catch (Exception ex) { Diag.Log("静默忽略 [ReportExporter.cs:69 宿主不支持就照常跑]：" + ex.Message); }

    try {
      BuildWordReport(report, path, companyName, standardName, standardNumber);
    } catch (Exception ex) {
      error = "生成 Word 意见表失败：" + ex.Message;
      Diag.Log("ReportExporter：" + ex);
      // Only runs on failure; after a successful save the new document stays open.
      CloseOrphanDocuments(app, docsBefore);
      return null;
    } finally {
      if (restoreVisibility) {
        try { ((dynamic)app!).ScreenUpdating = wasVisible; }
        catch (Exception ex) { Diag.Log("静默忽略 [ReportExporter.cs:89 app.ScreenUpdating 失败]：" + ex.Message); }
      }
    }

    try {
      // The text file sits next to the Word file, e.g. "out/意见.docx" gives "out/意见.txt".
      textPath = Path.ChangeExtension(path, ".txt");
      // UTF8Encoding(true) writes a byte-order mark so the Chinese text opens correctly in plain
      // editors.
      File.WriteAllText(textPath, BuildPlainText(report, companyName, standardName, standardNumber),
        new UTF8Encoding(true));
    } catch (Exception ex) {
      Diag.Log("ReportExporter：生成文本版失败：" + ex.Message);
      textPath = null;
    }
    return path;
  }

  /// <summary>
  /// Closes unsaved documents whose index is above the count recorded before the export, i.e. those
  /// opened during it.
  /// </summary>
  static void CloseOrphanDocuments(object? app, int docsBefore) {
    if (app is null || docsBefore < 0) return;
    try {
      var docs = (dynamic)app;
      var count = (int)docs.Documents.Count;
      // Counts down, so closing one document does not shift the indexes still to be visited. With
      // 5 documents before and 7 now, it checks 7 and 6.
      for (var i = count; i > docsBefore; i--) {
        object? candidate = null;
        try {
          candidate = docs.Documents[i];
          var saved = false;
          // If Saved cannot be read, the document counts as unsaved and is closed.
          try { saved = (bool)((dynamic)candidate).Saved; } catch { saved = false; }
          if (saved) continue;
          ((dynamic)candidate).Close(0);
          Diag.Log("ReportExporter：已清理导出失败留下的临时文档");
        } catch (Exception ex) {
          Diag.Log("ReportExporter：清理临时文档失败：" + ex.Message);
        }
      }
    } catch (Exception ex) {
      Diag.Log("ReportExporter：清理临时文档时异常：" + ex.Message);
    }
  }

  static void BuildWordReport(
      CheckReport report, string path,
      string? companyName, string? standardName, string? standardNumber) {
    var app = WordBridge.Application;
    if (app is null) throw new InvalidOperationException("无法访问 " + WordBridge.HostName + "。");

    // Creates a new document; every later step writes into this one.
    var doc = ((dynamic)app).Documents.Add();
    var page = ((dynamic)doc).PageSetup;
    var pageWidth = (double)((dynamic)page).PageWidth;
    var pageHeight = (double)((dynamic)page).PageHeight;
    ((dynamic)page).Orientation = 1;
    // Swaps width and height only when the page is still taller than it is wide, so a page already
    // in landscape keeps its size.
    if (pageHeight > pageWidth) {
      ((dynamic)page).PageWidth = pageHeight;
      ((dynamic)page).PageHeight = pageWidth;
    }
    WordBridge.EnsureStandardStyles(doc, out int _, out string _);

    dynamic content = ((dynamic)doc).Content;
    content.InsertAfter("GB/T 1.1-2020 合规检查修改意见表\r");
    // Styles paragraph 1, the title just inserted, using the fallback style if the primary one is
    // missing.
    TrySetStyle(doc, 1, "GBalritro_正文标准名称", "GBalritro_标准正文");
    // Content is read again after each insert so that it covers the text added so far.
    dynamic content2 = ((dynamic)doc).Content;
    content2.InsertAfter(HeaderBlock(report, companyName, standardName, standardNumber));
    var content3 = ((dynamic)doc).Content;
    // Collapse(0) moves to the end of the content, so the table is added after the header block.
    content3.Collapse(0);

    // One heading row plus one row per issue; issue i goes in row i + 2.
    var table = ((dynamic)doc).Tables.Add(content3, report.Issues.Count + 1, 4);
    table.Borders.Enable = 1;
    table.Range.Font.Size = 10.5f;
    try { table.Rows.Alignment = 1; } catch (Exception ex) { Diag.Log("静默忽略 [ReportExporter.cs:193 table.Rows.Alignment 失败]：" + ex.Message); }
    SetCell(table, 1, 1, "序号");
    SetCell(table, 1, 2, "章条编号");
    SetCell(table, 1, 3, "意见");
    SetCell(table, 1, 4, "处置");

    for (var i = 0; i < report.Issues.Count; i++) {
      var issue = report.Issues[i];
      var row = i + 2;
      SetCell(table, row, 1, SerialCellText(issue, i + 1));
      // Must run after column 1 is filled, because it colours the second paragraph that
      // SerialCellText creates.
      PaintSerialFlag(table, row, issue);
      SetCell(table, row, 2, LocationOf(issue));
      SetCell(table, row, 3, ComposeOpinion(issue));
      SetCell(table, row, 4, issue.DecisionLabel + "\u000B" + issue.StatusLabel);
    }

    // Fixed widths (46 + 72 + 478 + 90 = 686 points) replace auto-fit, and the heading row repeats
    // on each page. If this fails, the table keeps Word's defaults.
    try {
      ((dynamic)table).AllowAutoFit = false;
      ((dynamic)table).AutoFitBehavior(0);
      ((dynamic)table).Columns[1].Width = 46.0f;
      ((dynamic)table).Columns[2].Width = 72.0f;
      ((dynamic)table).Columns[3].Width = 478.0f;
      ((dynamic)table).Columns[4].Width = 90.0f;
      ((dynamic)table).Rows[1].HeadingFormat = true;
    } catch (Exception ex) { Diag.Log("静默忽略 [ReportExporter.cs:223 列宽调整失败不影响内容]：" + ex.Message); }

    var dir = Path.GetDirectoryName(path);
    // Creates the target folder if needed, so SaveAs2 does not fail on a missing directory.
    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
    ((dynamic)doc).SaveAs2(path);
    Diag.Log("ReportExporter：已导出 " + path + "（横向，四列，含等级标志）");
  }

  static string HeaderBlock(
      CheckReport report, string? companyName, string? standardName, string? standardNumber) {
    // Uses \r as the paragraph break and ends with an empty paragraph, leaving a blank line before
    // the table.
    return string.Format(
      "公司名称：{0}\r标准名称：{1}\r标准编号：{2}\r检查时间：{3}\r问题合计：{4} 项（严重 {5} · 警告 {6} · 提示 {7}；自动修复 {8} · 待确认 {9} · 仅报告 {10}）\r\r",
      FillOrBlank(companyName),
      FillOrBlank(standardName),
      FillOrBlank(standardNumber),
      report.StartedAt.ToString("yyyy-MM-dd HH:mm:ss"),
      report.Issues.Count,
      report.CountOf(Severity.Error),
      report.CountOf(Severity.Warning),
      report.CountOf(Severity.Info),
      report.CountOf(Decision.AutoFix),
      report.CountOf(Decision.AskUser),
      report.CountOf(Decision.ReportOnly));
  }

  /// <summary>
  /// An empty value becomes a fill-in line here, while BuildPlainText prints "-" instead.
  /// </summary>
  static string FillOrBlank(string? value) =>
    string.IsNullOrEmpty(value) ? "＿＿＿＿＿＿" : value!;

  /// <summary>
  /// Error and Warning put their label in a second paragraph, e.g. "3\r严重". Info shows only the
  /// number.
  /// </summary>
  static string SerialCellText(Issue issue, int serial) {
    return issue.Severity switch {
      Severity.Error => serial + "\r严重",
      Severity.Warning => serial + "\r警告",
      _ => serial.ToString()
    };
  }

  /// <summary>
  /// Info issues return without painting. Bold = -1 is COM true.
  /// </summary>
  static void PaintSerialFlag(dynamic table, int row, Issue issue) {
    int color;
    if (issue.Severity == Severity.Error) color = FlagColorError;
    else if (issue.Severity == Severity.Warning) color = FlagColorWarning;
    else return;
    try {
      var cell = table.Cell(row, 1).Range;
      // Checks that the label paragraph exists before colouring it.
      if (cell.Paragraphs.Count >= 2) {
        var flagRange = cell.Paragraphs[2].Range;
        flagRange.Font.Color = color;
        flagRange.Font.Bold = -1;
      }
    } catch (Exception ex) {
      Diag.Log("ReportExporter：标志上色失败（第 " + row + " 行）：" + ex.Message);
    }
  }

  /// <summary>
  /// Any failure to apply the primary style is treated as a reason to try the fallback style.
  /// </summary>
  static void TrySetStyle(dynamic doc, int paragraphNumber, string primary, string fallback) {
    try {
      ((dynamic)doc).Paragraphs[paragraphNumber].Style = primary;
    } catch {
      try { ((dynamic)doc).Paragraphs[paragraphNumber].Style = fallback; }
      catch (Exception ex) { Diag.Log("静默忽略 [ReportExporter.cs:320 忽略]：" + ex.Message); }
    }
  }

  /// <summary>
  /// A null text is written as empty. A failed cell is logged and skipped so the rest of the table
  /// still fills.
  /// </summary>
  static void SetCell(dynamic table, int row, int column, string text) {
    try {
      string t = (text ?? string.Empty).Replace("\u000B", "\r");
      table.Cell(row, column).Range.Text = t;
    } catch (Exception ex) {
      Diag.Log("ReportExporter：写单元格 " + row + "," + column + " 失败：" + ex.Message);
    }
  }

  /// <summary>
  /// Uses ClauseId, then LocationLabel, then "全文" (whole document) when neither is set.
  /// </summary>
  static string LocationOf(Issue issue) {
    if (!string.IsNullOrEmpty(issue.ClauseId)) return issue.ClauseId;
    if (!string.IsNullOrEmpty(issue.LocationLabel)) return issue.LocationLabel;
    return "全文";
  }

  /// <summary>
  /// Only the problem line is always present; each later section appears only when its field is
  /// non-empty, joined by \r so each is its own paragraph in the cell.
  /// </summary>
  static string ComposeOpinion(Issue issue) {
    var b = new StringBuilder();
    b.Append("【问题】").Append(issue.Message);
    if (!string.IsNullOrEmpty(issue.Excerpt)) b.Append("\r【原文】").Append(WordBridge.SanitizeStyleRefError(issue.Excerpt));
    if (!string.IsNullOrEmpty(issue.Suggest)) b.Append("\r【建议】").Append(issue.Suggest);
    if (!string.IsNullOrEmpty(issue.Reason)) b.Append("\r【理由】").Append(issue.Reason);
    if (!string.IsNullOrEmpty(issue.Standard)) b.Append("\r【依据】").Append(issue.Standard);
    return b.ToString();
  }

  /// <summary>
  /// Repeats the Word content as text, but the header shows only severity totals, not decision
  /// totals.
  /// </summary>
  static string BuildPlainText(
      CheckReport report, string? companyName, string? standardName, string? standardNumber) {
    var b = new StringBuilder();
    b.AppendLine("GB/T 1.1-2020 合规检查修改意见表");
    b.AppendLine("公司名称：" + (string.IsNullOrEmpty(companyName) ? "-" : companyName));
    b.AppendLine("标准名称：" + (string.IsNullOrEmpty(standardName) ? "-" : standardName));
    b.AppendLine("标准编号：" + (string.IsNullOrEmpty(standardNumber) ? "-" : standardNumber));
    b.AppendLine("检查时间：" + report.StartedAt.ToString("yyyy-MM-dd HH:mm:ss"));
    b.AppendLine(string.Format("问题合计：{0} 项（严重 {1} · 警告 {2} · 提示 {3}）",
      report.Issues.Count, report.CountOf(Severity.Error), report.CountOf(Severity.Warning), report.CountOf(Severity.Info)));
    b.AppendLine(new string('=', 72));
    for (var i = 0; i < report.Issues.Count; i++) {
      var issue = report.Issues[i];
      b.AppendLine();
      b.AppendLine(string.Format("{0}. [{1}] 章条编号：{2}", i + 1, issue.SeverityLabel, LocationOf(issue)));
      b.AppendLine("\t问题：" + issue.Message);
      if (!string.IsNullOrEmpty(issue.Excerpt)) b.AppendLine("\t原文：" + WordBridge.SanitizeStyleRefError(issue.Excerpt));
      if (!string.IsNullOrEmpty(issue.Suggest)) b.AppendLine("\t建议：" + issue.Suggest);
      if (!string.IsNullOrEmpty(issue.Reason)) b.AppendLine("\t理由：" + issue.Reason);
      if (!string.IsNullOrEmpty(issue.Standard)) b.AppendLine("\t依据：" + issue.Standard);
      // Decision and status share one line here, whereas the Word cell puts them on two.
      b.AppendLine("\t处置：" + issue.DecisionLabel + "　·　" + issue.StatusLabel);
    }
    return b.ToString();
  }
}
