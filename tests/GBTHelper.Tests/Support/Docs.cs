using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>Documents made for the tests, in the Word stand-in, on the UI thread (call inside Ui.Run).</summary>
    internal static class Docs
    {
        /// <summary>A new document with the GB styles and one paragraph per "style|text" line ("|text" keeps 标准正文).</summary>
        public static Word.Document New(params string[] lines)
        {
            Word.Document doc = Ui.App.Documents.Add();
            int count; string error;
            WordBridge.EnsureStandardStyles(doc, out count, out error);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] parts = lines[i].Split(new[] { '|' }, 2);
                Word.Range r = doc.Content;
                r.Collapse(0);
                if (i > 0) { r.InsertParagraphAfter(); r.Collapse(0); }
                r.InsertAfter(parts[1]);
                doc.Paragraphs[doc.Paragraphs.Count].Style = "GBalritro_" + (parts[0].Length == 0 ? "标准正文" : parts[0]);
            }
            return doc;
        }

        /// <summary>A document with known faults: a half-width comma, 必须 in a clause, no foreword, a skipped heading level.</summary>
        public static Word.Document Faulty()
        {
            return New(
                "正文标准名称|测试产品通用技术条件",
                "章标题|范围",
                "|本文件规定了测试产品的技术要求,适用于测试产品的生产。",
                "章标题|规范性引用文件",
                "|下列文件中的内容通过文中的规范性引用而构成本文件必不可少的条款。",
                "章标题|术语和定义",
                "|下列术语和定义适用于本文件。",
                "章标题|技术要求",
                "二级条标题|温度",
                "|设备必须可靠接地。");
        }

        /// <summary>A new document from a template, through 模板新建 as the user picks it (call outside Ui.Run).</summary>
        public static Word.Document Skeleton(string category = "国家标准")
        {
            Ui.Click("btnBuildSkeleton", category);
            return Ui.Run(() => Ui.App.ActiveDocument);
        }

        public static string Text(Word.Paragraph p)
        {
            return p.Range.Text.TrimEnd('\r', '\a', '\f');
        }

        public static string Style(Word.Paragraph p)
        {
            return ((Word.Style)p.Style).NameLocal;
        }

        /// <summary>What a reader sees: the list number, a space, the text.</summary>
        public static string Shown(Word.Paragraph p)
        {
            string number = p.Range.ListFormat.ListString;
            return (string.IsNullOrEmpty(number) ? "" : number + " ") + Text(p);
        }

        public static List<Word.Paragraph> Paragraphs(Word.Document doc)
        {
            return doc.Paragraphs.Cast<Word.Paragraph>().ToList();
        }

        public static int IndexOf(Word.Document doc, Func<Word.Paragraph, bool> match)
        {
            List<Word.Paragraph> all = Paragraphs(doc);
            for (int i = 0; i < all.Count; i++) if (match(all[i])) return i + 1;
            return -1;
        }

        public static void Select(Word.Document doc, int paragraph)
        {
            doc.Paragraphs[paragraph].Range.Select();
        }

        /// <summary>Saves into a fresh temporary folder and returns the path.</summary>
        public static string Save(Word.Document doc, string name)
        {
            string path = Path.Combine(Env.Temp("doc"), name);
            doc.SaveAs2(path);
            return path;
        }

        public static void CloseAll()
        {
            while (Ui.App.Documents.Count > 0) Ui.App.ActiveDocument.Close(0);
        }
    }
}
