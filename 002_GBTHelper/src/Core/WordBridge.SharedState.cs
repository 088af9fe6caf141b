/*
 * Shared static state for the WordBridge partial class: precompiled regular expressions that scan
 * WordprocessingML markup (section properties, page margins, page numbering, paragraphs, styles,
 * header and footer references), data classes describing section headers, footers, page setup and
 * landscape-page checks, and per-object caches. Describe builds a one-line text summary of a live
 * document through dynamic calls. BatchWriteScopeImpl takes the edit gate for a document, then
 * switches off screen updating and background pagination on the host application, saving the
 * previous values first.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Built once when the type is initialized, so every member of the partial class shares the
        /// same array.
        /// </summary>
        private static readonly string[] NumberedHeadingStyleNameList = BuildNumberedHeadingStyleNames();

        public static string Describe(dynamic doc)
        {
            // Each value is read through dynamic dispatch, so any failure while reading the name
            // or paragraph count jumps to the catch and appends a fallback message after whatever
            // text was already added.
            var sb = new StringBuilder();
            try
            {
                sb.Append("宿主：").Append(HostName)
                  .Append("；文档：").Append(Convert.ToString(doc.Name))
                  .Append("；段落数：").Append(Convert.ToString(doc.Paragraphs.Count));
            }
            catch { sb.Append("（无法读取文档信息）"); }

            return sb.ToString();
        }

        private static int _plannedLayoutPara = -1;

        /// <summary>
        /// Matches only the self-closing form of the margin tag, unlike PgMarTagRegex below, which
        /// also matches a closing tag.
        /// </summary>
        private static readonly Regex BodyMarginTagRegex =
            new Regex(@"<w:pgMar\b[^>]*/>", RegexOptions.Compiled);
        /// <summary>
        /// Covers both self-closing and paired forms; Singleline lets the lazy body cross newlines
        /// and stop at the first closing tag.
        /// </summary>
        private static readonly Regex PgNumTypeTagRegex =
            new Regex(@"<w:pgNumType\b[^>]*/>|<w:pgNumType\b[^>]*>.*?</w:pgNumType>", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex PgMarTagRegex =
            new Regex(@"<w:pgMar\b[^>]*/>|</w:pgMar>", RegexOptions.Compiled);
        /// <summary>
        /// The word boundary after the tag name keeps longer names out: in sectPrChange, r and C
        /// are both word characters, so no match.
        /// </summary>
        private static readonly Regex SectPrOpenTagRegex =
            new Regex(@"<w:sectPr\b[^>]*>", RegexOptions.Compiled);
        /// <summary>
        /// The boundary after w:p excludes tags such as w:pPr and w:proofErr, so only whole
        /// paragraph elements match.
        /// </summary>
        private static readonly Regex ParagraphBlockRegex =
            new Regex(@"<w:p\b[^>]*>.*?</w:p>", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex PageBreakBeforeTagRegex =
            new Regex(@"<w:pageBreakBefore\b[^>]*/>|<w:pageBreakBefore\b[^>]*>.*?</w:pageBreakBefore>", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex SectPrRegex =
            new Regex(@"<w:sectPr\b[^>]*>.*?</w:sectPr>", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Attributes must appear in this exact order: top, right and left must be zero, with an
        /// optional signed bottom between them, e.g. w:top="0" w:right="0" w:bottom="-720"
        /// w:left="0" matches.
        /// </summary>
        private static readonly Regex CoverPgMarMarker =
            new Regex(@"w:top=""0""\s+w:right=""0""\s+(?:w:bottom=""-?\d+""\s+)?w:left=""0""", RegexOptions.Compiled);
        private static readonly Regex HdrFtrRefRegex =
            new Regex(@"<w:(?:headerReference|footerReference)\b[^>]*/>", RegexOptions.Compiled);
        private static readonly Regex TitlePgRegex =
            new Regex(@"<w:titlePg\b[^>]*/>", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 captures the styleId value of each whole style element.
        /// </summary>
        private static readonly Regex StyleBlockRegex =
            new Regex(@"<w:style\b[^>]*\bw:styleId=""([^""]+)""[^>]*>.*?</w:style>", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Anchored at line start; whitespace may be spaces, tabs, vertical tabs or non-breaking
        /// spaces, and the parenthesised part accepts ASCII or full-width brackets, with named
        /// groups so callers can rebuild the spacing.
        /// </summary>
        private static readonly Regex AnnexTocEntryRegex = new Regex(
            @"^(?<mark>附\s*录\s*[A-Za-z0-9Ａ-Ｚａ-ｚ]+)(?<s1>[ \t\u000B\u00A0]+)" +
            @"(?<nature>[（(]\s*(?:规范性|资料性)\s*[）)])(?<s2>[ \t\u000B\u00A0]+)",
            RegexOptions.Compiled);
        private static readonly List<DateEventHost> DateEventHosts = new List<DateEventHost>();
        /// <summary>
        /// Entries are keyed weakly, so a cache lives only as long as its key object stays
        /// reachable elsewhere.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, NameSyncCache> NameSyncCaches =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, NameSyncCache>();
        private static DateTime _lastLandscapeToast = DateTime.MinValue;
        internal sealed class LandscapePageState
        {
            public int SectionIndex;
            public int PageNo;
            public bool NeedHeader;
            public bool HasHeader;
            public bool NeedFooter;
            public bool HasFooter;
            /// <summary>
            /// Example: NeedHeader true and HasHeader false gives true whatever the footer flags
            /// are.
            /// </summary>
            public bool Missing { get { return (NeedHeader && !HasHeader) || (NeedFooter && !HasFooter); } }
        }
        internal sealed class LandscapeInspection
        {
            public int LandscapeSections;
            public int MissingPages;
            public string Detail;
        }
        private sealed class LandscapePlanItem
        {
            public int SectionIndex;
            public int PageNo;
            public bool Odd;
            public object Anchor;
        }
        private sealed class PageNumberEdit
        {
            public int Start;
            public int Length;
            public string Text;
        }
        public sealed class SectionFurniture
        {
            public bool Read { get; set; }
            public readonly List<string> CoverHeaders = new List<string>();
            public readonly List<string> CoverFooters = new List<string>();
            public readonly List<string> BodyHeaders = new List<string>();
            public readonly List<string> BodyFooters = new List<string>();
            public readonly List<FurnitureInfo> Infos = new List<FurnitureInfo>();
            public readonly List<PageSetupInfo> PageSetups = new List<PageSetupInfo>();
        }
        public sealed class FurnitureInfo
        {
            public string Type = "default", Text = string.Empty, PartName = string.Empty, StyleId = string.Empty;
            public string FontName = string.Empty;
            public int SectionIndex;
            public bool Cover, IsHeader, HasBottomBorder, HasPageField;
            public float FontSize;
            public bool Bold;
        }
        public sealed class PageSetupInfo
        {
            public int SectionIndex;
            public bool Cover;
            public float PageWidth, PageHeight;
            public float Top, Right, Bottom, Left, Header, Footer, Gutter;
            public bool MirrorMargins, Landscape;
        }
        private sealed partial class BatchWriteScopeImpl : IDisposable
        {
            private readonly IDisposable _gate;
            private readonly dynamic _app;
            private readonly object _screen;
            private readonly object _pagination;
            /// <summary>
            /// These flags are set after the read succeeds but before the write, so a value is
            /// marked saved even if switching the option off then throws.
            /// </summary>
            private readonly bool _screenSaved;
            private readonly bool _paginationSaved;

            public BatchWriteScopeImpl(dynamic doc)
            {
                // The gate is acquired before the application check, so it is held even when no
                // application is available.
                _gate = EditGate(doc);
                _app = Application;
                if (_app == null) return;

                try
                {
                    _screen = _app.ScreenUpdating;
                    _screenSaved = true;
                    _app.ScreenUpdating = false;
                }
                catch (Exception ex) { Diag.Log("静默忽略 [BatchWriteScope 关屏幕刷新失败]：" + ex.Message); }

                try
                {
                    _pagination = _app.Options.Pagination;
                    _paginationSaved = true;
                    _app.Options.Pagination = false;
                }
                catch (Exception ex) { Diag.Log("静默忽略 [BatchWriteScope 关后台重排版失败]：" + ex.Message); }
            }
        }
    }
}
