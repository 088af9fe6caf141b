/*
 * Tests of the landscape page and end-line buttons, run against documents built through the
 * add-in's ribbon. Each test calls the add-in with Ui.Click and reads the document inside Ui.Run,
 * so every Word call happens on the host's UI thread. Boxes collects the names of the shapes that
 * carry the shared prefix, and several tests count these shapes before and after deleting them.
 * Dispose closes every document after each test, so the next test starts with none open in the
 * shared host.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using GBTHelper.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>Landscape pages with their rotated header and page-number boxes, the checks on save and print, the end line.</summary>
    public class LandscapeEndLineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, while the host
        /// lives for the whole run, so documents must be closed here.
        /// </summary>
        public void Dispose() { Ui.Run(Docs.CloseAll); }

        /// <summary>
        /// Every shape the add-in names with this prefix counts as a box. The 眉 and 脚 suffixes used
        /// below tell the two kinds apart.
        /// </summary>
        private const string BoxPrefix = "GBTHelper横排书眉页码";

        private static string[] Boxes(Word.Document doc)
        {
            // The names are sorted with ordinal matching, so Length is the box count.
            return Ui.Run(() => doc.Shapes.Cast<Word.Shape>().Select(s => s.Name).Where(n => n.StartsWith(BoxPrefix, StringComparison.Ordinal)).OrderBy(n => n).ToArray());
        }

        /// <summary>A skeleton with a landscape page inserted from the body's last page.</summary>
        private static Word.Document WithLandscape()
        {
            Word.Document doc = Docs.Skeleton();
            // Selects the paragraph with this exact text, so the landscape page is inserted there.
            // IndexOf is 1-based like doc.Paragraphs and returns -1 when nothing matches.
            Ui.Run(() => Docs.Select(doc, Docs.IndexOf(doc, p => Docs.Text(p) == "（编写检验规则的具体内容。）")));
            Ui.Click("btnLandscape");
            return doc;
        }

        [Fact]
        public void InsertLandscapeAddsALandscapeSectionWithItsHeaderAndPageNumberBoxes()
        {
            Word.Document doc = WithLandscape();
            // The orientation of each section, in document order.
            var orientations = Ui.Run(() => doc.Sections.Cast<Word.Section>().Select(s => (int)s.PageSetup.Orientation).ToArray());
            // Exactly one section has orientation 1, Word's landscape value.
            Assert.Equal(1, orientations.Count(o => o == 1));
            Assert.Equal(2, Boxes(doc).Length);
            Assert.Contains(Boxes(doc), n => n.StartsWith(BoxPrefix + "眉", StringComparison.Ordinal));
            // Array indexes start at 0 and sections at 1. For example, orientations {0, 0, 1, 0}
            // gives land = 3.
            int land = Array.IndexOf(orientations, 1) + 1;
            Assert.All(Ui.Run(() => doc.Sections[land].Range.Paragraphs.Cast<Word.Paragraph>().Select(Docs.Style).ToList()),
                s => Assert.Equal("GBalritro_标准正文", s));
        }

        [Fact]
        public void RefreshLandscapeRebuildsMissingBoxesAndTheInspectionFollows()
        {
            Word.Document doc = WithLandscape();
            // A freshly inserted landscape page is not missing any boxes.
            Assert.Equal(0, Ui.Run(() => WordBridge.InspectLandscapeBoxes(doc).MissingPages));
            // Deletes the first 脚 box and keeps the 眉 box, so one page becomes incomplete.
            Ui.Run(() => doc.Shapes.Cast<Word.Shape>().First(s => s.Name.StartsWith(BoxPrefix + "脚", StringComparison.Ordinal)).Delete());
            var missing = Ui.Run(() => WordBridge.InspectLandscapeBoxes(doc));
            // The inspection still finds the section, and now reports one page missing a box.
            Assert.Equal(1, missing.LandscapeSections);
            Assert.Equal(1, missing.MissingPages);
            Ui.Click("btnRefreshLandscape");
            Assert.Equal(2, Boxes(doc).Length);
            Assert.Equal(0, Ui.Run(() => WordBridge.InspectLandscapeBoxes(doc).MissingPages));
        }

        [Fact]
        public void PortraitDocumentsHaveNoLandscapeSections()
        {
            // The "|正文。" line has no style part, so it keeps 标准正文.
            Word.Document doc = Ui.Run(() => Docs.New("章标题|范围", "|正文。"));
            Assert.Equal(0, Ui.Run(() => WordBridge.InspectLandscapeBoxes(doc).LandscapeSections));
        }

        [Fact]
        public void PrintAsksAboutMissingBoxesAndNoCancelsPrinting()
        {
            Word.Document doc = WithLandscape();
            // ToList takes a snapshot first, so the Shapes collection is not changed while it is
            // being enumerated.
            Ui.Run(() => { foreach (Word.Shape s in doc.Shapes.Cast<Word.Shape>().ToList()) s.Delete(); });
            // Reads the non-public instance field Printed from Ui.App through reflection, as a
            // list whose Count counts print jobs.
            var printed = (IList)typeof(Word.Application).GetField("Printed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Ui.App);
            int before = printed.Count;
            // Answering "No" to the missing-box question must leave the job count unchanged.
            Ui.Run(() => doc.PrintOut(), "No");
            Assert.Contains(Ui.Dialogs, d => d.StartsWith("横向页缺少书眉页码", StringComparison.Ordinal));
            Assert.Equal(before, printed.Count);
            // Answering "Yes" lets exactly one job through.
            Ui.Run(() => doc.PrintOut(), "Yes");
            Assert.Equal(before + 1, printed.Count);
        }

        [Fact]
        public void SaveWarnsAboutMissingBoxesWithoutStoppingTheSave()
        {
            Word.Document doc = WithLandscape();
            Ui.Run(() => { foreach (Word.Shape s in doc.Shapes.Cast<Word.Shape>().ToList()) s.Delete(); });
            // The save itself must succeed even though the boxes are gone.
            string path = Ui.Run(() => Docs.Save(doc, "landscape.docx"));
            bool blinked = false;
            // The warning arrives on the status bar after the save returns. The loop polls every
            // 100 ms for up to 5 s, and Ui.Read keeps the queued answers and dialogs.
            for (int i = 0; i < 50 && !blinked; i++)
            {
                Ui.Wait(100);
                blinked = Ui.Read(() => (string)Ui.App.StatusBar).Contains("请检查页眉页脚");
            }
            Assert.True(System.IO.File.Exists(path));
            Assert.True(blinked);
        }

        [Fact]
        public void EndLineGoesUnderTheLastContentAndMovesWhenABackPageIsAdded()
        {
            Word.Document doc = Docs.Skeleton();
            Ui.Click("btnEndLine");
            int last = Ui.Run(() => doc.Paragraphs.Count);
            // FindEndLineParagraph returns a 1-based paragraph index, here the document's last
            // paragraph.
            Assert.Equal(last, Ui.Run(() => WordBridge.FindEndLineParagraph(doc)));
            // A non-zero line style on border -3 means a line is drawn there.
            Assert.True(Ui.Run(() => (int)doc.Paragraphs[last].Range.ParagraphFormat.Borders[-3].LineStyle) != 0);
            // Adds a back page after the current content.
            Ui.Click("btnPage_bibliography");
            int end = Ui.Run(() => WordBridge.FindEndLineParagraph(doc));
            // The end line follows to the new last paragraph.
            Assert.Equal(Ui.Run(() => doc.Paragraphs.Count), end);
            // Exactly one empty paragraph still has the line, so the old end line was not left
            // behind.
            Assert.Equal(1, Ui.Run(() => Docs.Paragraphs(doc).Count(p => (int)p.Range.ParagraphFormat.Borders[-3].LineStyle != 0 && Docs.Text(p).Length == 0)));
        }
    }
}
