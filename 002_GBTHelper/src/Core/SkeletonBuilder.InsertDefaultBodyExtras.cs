/*
 * Fills a newly built standard document with default body content, working through WordBridge
 * calls on a dynamic Word document. It first adds two sample reference entries to the normative
 * references section. It then adds a block of sample chapters before the body placeholder. Last,
 * it deletes the template placeholder paragraphs. The chapter block must be inserted before the
 * cleanup runs, because the cleanup deletes the paragraph used to locate that block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void InsertDefaultBodyExtras(dynamic doc)
        {
            var parts = new List<ParagraphSeed>
            {
                new ParagraphSeed("GB/T 1.1—2020　标准化工作导则　第1部分：标准化文件的结构和起草规则", "GBalritro_标准正文"),
                new ParagraphSeed("GB/T XXXXX—XXXX　××××（引用文件名称）", "GBalritro_标准正文")
            };

            // Zero or less means the intro paragraph was not found. Inserting before paragraph ni
            // + 1 puts the entries directly after the intro.
            int ni = (int)WordBridge.FindParagraphByText(doc, NormativeIntro);
            if (ni > 0)
                WordBridge.InsertBlockBefore(doc, ni + 1, parts);
            else
            {
                // If there is no intro text, the entries are anchored to the heading paragraph
                // instead. If neither is found, no reference entries are added.
                int nh = (int)WordBridge.FindParagraph(doc, "GBalritro_章标题", "规范性引用文件");
                if (nh > 0)
                    WordBridge.InsertBlockBefore(doc, nh + 1, parts);
            }

            // The chapters go before the placeholder, so they end up exactly where it stood once
            // the cleanup removes it.
            int tm = (int)WordBridge.FindParagraphByText(doc, "请在此处继续编写正文");
            if (tm > 0)
                WordBridge.InsertBlockBefore(doc, tm, DefaultBodyChapters());

            // 删除模板占位文案段
            RemovePlaceholderParagraphs(doc);
        }

        /// <summary>
        /// List order is document order. Each heading seed is followed by its body-style text.
        /// </summary>
        private static List<ParagraphSeed> DefaultBodyChapters()
        {
            return new List<ParagraphSeed>
            {
                new ParagraphSeed("示例术语", "GBalritro_一级条标题"),
                new ParagraphSeed("example term", "GBalritro_标准正文"),
                new ParagraphSeed("（给出该术语的定义。）", "GBalritro_标准正文"),
                new ParagraphSeed("总体要求", "GBalritro_章标题"),
                new ParagraphSeed("（编写总体要求的具体内容。）", "GBalritro_标准正文"),
                new ParagraphSeed("一般要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("具体要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("技术要求", "GBalritro_章标题"),
                new ParagraphSeed("（编写技术要求的具体内容。）", "GBalritro_标准正文"),
                new ParagraphSeed("一般要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("具体要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("试验方法", "GBalritro_章标题"),
                new ParagraphSeed("（编写试验方法的具体内容。）", "GBalritro_标准正文"),
                new ParagraphSeed("一般要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("具体要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("检验规则", "GBalritro_章标题"),
                new ParagraphSeed("（编写检验规则的具体内容。）", "GBalritro_标准正文"),
                new ParagraphSeed("一般要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"),
                new ParagraphSeed("具体要求", "GBalritro_一级条标题"),
                new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"),
            };
        }

        private static void RemovePlaceholderParagraphs(dynamic doc)
        {
            string[] phrases = { "请在此处逐条编写规范性引用文件", "请在此处继续编写术语和定义", "请在此处继续编写正文" };
            foreach (var phrase in phrases)
            {
                // The loop repeats so that every copy of a phrase is removed. It stops once
                // FindParagraphByText no longer finds the phrase, or when a delete fails, which
                // keeps it from finding the same paragraph forever.
                while (true)
                {
                    int n = (int)WordBridge.FindParagraphByText(doc, phrase);
                    if (!(n > 0)) break;
                    if (!WordBridge.DeleteParagraph(doc, n)) break;
                }
            }
        }

        /// <summary>
        /// A null or empty input returns an empty string. Otherwise the text goes through
        /// CleanParagraphText, then its tabs are removed and the ends are trimmed.
        /// </summary>
        private static string CleanCoverName(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var s = WordBridge.CleanParagraphText(raw);
            return s.Replace("\t", string.Empty).Trim();
        }
    }
}
