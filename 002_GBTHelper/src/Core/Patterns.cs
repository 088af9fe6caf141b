/*
 * Holds the compiled regular expressions that the rest of the program uses to recognise the
 * structure of Chinese document text. It covers clause numbers and headings, formula number tails
 * and references, and table and figure captions. It also covers continuation and footnote lines,
 * and cleanup of whitespace, year suffixes and Latin leading words. Each pattern is a static
 * readonly field that is built once and matched anywhere without shared mutable state.
 */
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    /// <summary>
    /// Examples traced through the patterns: ClauseId accepts "4.2.1" but rejects "4." and "4.".
    /// ClauseHead needs whitespace after the number, so "4.2 范围" matches but "4.2范围" does not. A
    /// leading 0 fails both branches. TableCaption on "表A.1 参数" yields number "A.1" and title "参数",
    /// and also accepts full-width digits. FormulaReference on "见式（3）" captures num "3".
    /// </summary>
    internal static class Patterns
    {
        // 条款号：纯数字 + 点号，可连续多段
        public static readonly Regex ClauseId = new Regex(@"^\d+(\.\d+)*$", RegexOptions.Compiled);
        // 条款标题（带章/不带章）。带章：第 X 章
        public static readonly Regex ClauseHead = new Regex(
            @"^第\s*[1-9]\d*\s*章" +
            @"|^[1-9]\d*(\.\d+)*\s",
            RegexOptions.Compiled);
        // 公式右编号尾部：制表符 + (N) 或末尾 (N)
        public static readonly Regex FormulaNumberTail = new Regex(
            @"[\t \u3000…·]*[\(（](?:[A-Z]\.)?\d+[\)）]$",
            RegexOptions.Compiled);
        // 公式被引编号
        public static readonly Regex FormulaReference = new Regex(
            @"见?式\s*[（(]\s*(?<num>(?:[A-Z]\.)?\d+)\s*[)）]",
            RegexOptions.Compiled);
        // 表号抽取（单次）
        public static readonly Regex TableCaptionNumber = new Regex(
            @"^(?:续表|表)\s*((?:[A-Za-z]\.)?[0-9０-９]+(?:\.[0-9０-９]+)*)",
            RegexOptions.Compiled);
        // 表标题：表/续表 + 序号 + 标题
        public static readonly Regex TableCaption = new Regex(
            @"^(?<prefix>续表|表)\s*(?<number>(?:[A-Za-z]\.)?[0-9０-９]+(?:\.[0-9０-９]+)*)\s*(?<title>.*)$",
            RegexOptions.Compiled);
        // 图题
        public static readonly Regex FigureCaption = new Regex(
            @"^(?<prefix>图)\s*(?<number>(?:[A-Za-z]\.)?[0-9０-９]+(?:\.[0-9０-９]+)*)\s*(?<title>.*)$",
            RegexOptions.Compiled);
        // 续表续栏（"续表 N"或"表 N（续）"）
        public static readonly Regex ContinuationLine = new Regex(
            @"^(?:续表\s*(?:(?:[A-Za-z]\.)?[0-9０-９]+(?:\.[0-9０-９]+)*)?|表\s*(?:(?:[A-Za-z]\.)?[0-9０-９]+(?:\.[0-9０-９]+)*)?\s*.*[（(]续[）)])\s*$",
            RegexOptions.Compiled);
        // 脚注行：以 a) 起首
        public static readonly Regex FootnoteMark = new Regex(
            @"^[a-z]\)",
            RegexOptions.Compiled);
        // 多空白 → 单空白
        public static readonly Regex WhitespaceRun = new Regex(
            @"\s+",
            RegexOptions.Compiled);
        // 年号后缀（"-YYYY"）
        public static readonly Regex YearSuffix = new Regex(
            @"-\d{4}$",
            RegexOptions.Compiled);
        // 拉丁词头
        public static readonly Regex LatinLead = new Regex(
            @"^[A-Za-z][A-Za-z0-9\-]*",
            RegexOptions.Compiled);
        // 拉丁词起首词（ASCII 字母起、长度 ≥ 2）
        public static readonly Regex LatinLeadWord = new Regex(
            @"^[A-Za-z][A-Za-z0-9\-]{1,}",
            RegexOptions.Compiled);
    }
}
