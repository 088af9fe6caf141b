/*
 * Gives static access to the host application and its active document, tells WPS from Word by the
 * current process name, and counts, checks or builds the standard styles in a document. Nearly
 * every member catches COM errors, logs them through Diag.Log and returns null, 0 or false, so
 * callers must check those results. The process name is read once and cached in _hostProcess on
 * the first IsWps call. Building styles is passed on to StyleGen.
 */
using System;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 与 Word / WPS 交互的薄桥。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// Null means the process name has not been read yet; an empty string means the lookup
        /// failed.
        /// </summary>
        private static string _hostProcess;
        private const string Prefix = "GBalritro_";
        private const string FormulaSequenceBody = "GBFormula";
        private const string FormulaBookmarkPrefix = "GBFormulaRef";
        private static string _plannedLayoutDoc;
        private const string RotatedBoxPrefix = "GBTHelper横排书眉页码";
        /// <summary>
        /// The escape is a zero-width space.
        /// </summary>
        private const string StoryPlaceholder = "\u200B";
        private const double PageNumberSideIndentPt = 11.35;
        private static string _cachedPackageKey;
        private static string _cachedPackage;
        private static string _cachedPartsSource;
        private static System.Collections.Generic.Dictionary<string, string> _cachedParts;
        private const double EndLineBorderOverhangPt = 3.27;
        public const string StyleRefErrorText = "错误!文档中没有指定样式的文字。";
        public const string DateDisplayFormat = "yyyy-MM-dd";
        private static Word.ApplicationEvents4_Event _appEvents;
        private static Word.ApplicationEvents4_DocumentBeforeSaveEventHandler _beforeSaveHandler;
        private static Word.ApplicationEvents4_DocumentBeforePrintEventHandler _beforePrintHandler;
        private static Word.ApplicationEvents4_WindowSelectionChangeEventHandler _selectionHandler;
        private static bool _beforeSaveHooked;
        private static System.Windows.Forms.Timer _statusBlinkTimer;
        private static string _statusBlinkText;
        private static int _statusBlinkLeft;
        private static bool _statusBlinkOn;
        private static bool _selectionSyncing;
        internal static int SelectionChangeTicks;
        /// <summary>
        /// Word's automatic colour value, 0xFF000000 read as a signed int.
        /// </summary>
        public const int ColorAutomatic = -16777216;

        /// <summary>当前宿主是否为 WPS。</summary>
        public static bool IsWps
        {
            get
            {
                // The lookup runs only once; after a failure, the empty string stops any retry and
                // makes every check below false.
                if (_hostProcess == null)
                {
                    try
                    {
                        _hostProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName ?? string.Empty;
                    }
                    catch
                    {
                        _hostProcess = string.Empty;
                    }
                }
                // Example: a process named "wps" lowercases to "wps" and gives true, while
                // "WINWORD" becomes "winword", matches none of the substrings and gives false.
                var p = _hostProcess.ToLowerInvariant();
                return p.Contains("wps") || p.Contains("et") || p.Contains("wpp");
            }
        }

        public static string HostName { get { return IsWps ? "WPS 文字" : "Microsoft Word"; } }

        /// <summary>
        /// Returns null instead of throwing when the add-in's application cannot be reached, so
        /// ActiveDocument checks for null before using it.
        /// </summary>
        public static dynamic Application
        {
            get
            {
                try
                {
                    return Globals.ThisAddIn.Application;
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：取 Application 失败：" + ex.Message);
                    return null;
                }
            }
        }

        public static dynamic ActiveDocument()
        {
            var app = Application;
            if (app == null) return null;
            try
            {
                // Reading ActiveDocument with no document open would throw, so a zero count
                // returns null first.
                if ((int)app.Documents.Count == 0) return null;
                return app.ActiveDocument;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：取 ActiveDocument 失败：" + ex.Message);
                return null;
            }
        }

        /// <summary>当前文档里已存在的「国标样式」个数。</summary>
        public static int CountStandardStyles(dynamic doc)
        {
            var n = 0;
            if (doc == null) return 0;
            try
            {
                var styles = doc.Styles;
                var total = (int)styles.Count;
                // Word collections are 1-based, so the loop runs from 1 through Count inclusive.
                for (var i = 1; i <= total; i++)
                {
                    // The inner try skips a style whose name cannot be read and keeps counting;
                    // the outer catch still returns the count reached so far.
                    try
                    {
                        var name = Convert.ToString(styles[i].NameLocal) ?? string.Empty;
                        if (StyleNames.IsStandard(name)) n++;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [WordBridge.cs:122 个别样式取不到名不影响整体统计]：" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：统计样式失败：" + ex.Message);
            }
            return n;
        }

        /// <summary>
        /// 返回 <c>Boolean</c>：文档里是否已存在「国标样式」认可的样式集。
        /// 以 <c>GBalritro_标准正文</c> 为代表样式判断；取不到样式或读属性抛错时一律返回 <c>false</c>。
        /// </summary>
        public static bool HasStandardStyles(dynamic doc)
        {
            // A null document returns false without touching COM.
            if (doc == null) return false;
            try
            {
                // styles.Item 按名取，取不到抛错即走 false，无需另写枚举判定。
                doc.Styles.Item("GBalritro_标准正文");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>建齐全部国标样式。</summary>
        public static bool EnsureStandardStyles(dynamic doc, out int styleCount, out string error)
        {
            styleCount = 0;
            error = null;
            // The return value and both out values come straight from
            // StyleGen.EnsureStandardStyles.
            return GBTHelper.StyleGen.EnsureStandardStyles(doc, out styleCount, out error);
        }
    }
}
