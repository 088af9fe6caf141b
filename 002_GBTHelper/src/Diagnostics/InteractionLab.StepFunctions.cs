/*
 * Each step runs one Word action on the document through SkeletonBuilder or WordBridge and returns
 * a status line that starts with ✔ on the expected outcome and ✗ otherwise, followed by the
 * helper's message.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GBTHelper.Core;
using word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    static partial class InteractionLab
    {
private static string TryDeleteBibliography(dynamic app, dynamic doc) { string m; return (SkeletonBuilder.DeleteBibliographyPage(doc, out m) ? "✔ " : "✗ ") + m; }
/// <summary>
/// The marks are inverted here because this step expects the deletion to be refused.
/// </summary>
private static string ExpectBibliographyDeleteRefused(dynamic app, dynamic doc) { string m; return (SkeletonBuilder.DeleteBibliographyPage(doc, out m) ? "✗ 竟然还删掉了：" : "✔ 已提示：") + m; }
private static string TryDeleteIntro(dynamic app, dynamic doc) { string m; return (SkeletonBuilder.DeleteIntroPage(doc, out m) ? "✔ " : "✗ ") + m; }
/// <summary>
/// EndKey(6) moves the selection to the end of the document before inserting, and the section count
/// is compared before and after.
/// </summary>
private static string TryInsertLandscape(dynamic app, dynamic doc) { app.Selection.EndKey(6); int o = SectionCountOf(doc); string e; if (!WordBridge.InsertLandscapeSection(doc, out e)) return "✗ " + e; return "✔ 节数 " + o + "→" + SectionCountOf(doc); }
/// <summary>
/// Math.Min keeps Substring in range when the message is shorter than 24 characters.
/// </summary>
private static string TryInsertAnnexPage(dynamic app, dynamic doc) { string m; if (!SkeletonBuilder.InsertPage(doc, "annex", null, out m)) return "✗ " + m; return "✔ " + m.Substring(0, Math.Min(24, m.Length)); }
private static string TryInsertLandscapeAgain(dynamic app, dynamic doc) { app.Selection.EndKey(6); int o = SectionCountOf(doc); string e; if (!WordBridge.InsertLandscapeSection(doc, out e)) return "✗ " + e; return "✔ 节数 " + o + "→" + SectionCountOf(doc); }
    }
}
