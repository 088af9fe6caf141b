/*
 * Holds fixed data for building a document skeleton: page-kind key and label pairs, an annex
 * record that formats its own heading text, and template foreword lines.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// Each inner array is a two-item pair, with an English key first and the Chinese page
        /// label second.
        /// </summary>
        public static readonly string[][] PageKinds = new[]{
            new[]{"cover","封面页"},new[]{"toc","目次页"},new[]{"foreword","前言页"},
            new[]{"intro","引言页"},new[]{"body","正文页"},new[]{"annex","附录页"},
            new[]{"bibliography","参考文献页"}};

        public sealed class AnnexMarkInfo
        {
            public int Index;
            public string Letter = string.Empty;
            public string Name = string.Empty;
            /// <summary>
            /// Uses "?" when Letter is null or empty, and drops the separator when Name is; Letter
            /// "B" with Name "X" gives "附录 B · X".
            /// </summary>
            public string Display {
                get {
                    string L = string.IsNullOrEmpty(Letter) ? "?" : Letter;
                    return string.IsNullOrEmpty(Name) ? ("附录 " + L) : ("附录 " + L + " · " + Name);
                }
            }
        }
        /// <summary>
        /// The ××× marks are placeholders for text to be filled in.
        /// </summary>
        private static readonly string[] ForewordLines = new[]{
            "本文件按照 GB/T 1.1—2020《标准化工作导则　第 1 部分：标准化文件的结构和起草规则》的规定起草。",
            "（本文件代替标准编号。）",
            "请注意本文件的某些内容可能涉及专利。本文件的发布机构不承担识别专利的责任。",
            "本文件由×××提出。","本文件由×××归口。",
            "本文件起草单位：×××。","本文件主要起草人：×××。",
            "本文件为首次发布。"};
        private static readonly string[] IntroductionLines = new[]
        {
            ""
        };

    }
}
