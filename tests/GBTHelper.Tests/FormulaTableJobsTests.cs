/*
 * Builds small documents with equations, tables and pictures and drives the formula, table,
 * caption and note buttons on them, checking the text, list numbers, fields and borders that
 * result. MakeEquation and AddTable prepare the object under test, and the test leaves the
 * selection where the next button reads it. Several tests click twice or edit the document between
 * clicks, pinning that numbers follow the current order of formulas and tables without
 * duplicating. Docs.CloseAll runs on dispose after each test.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>Formula numbers and references, 式中 blocks, tables, table and figure captions, table notes.</summary>
    public class FormulaTableJobsTests : IDisposable
    {
        public void Dispose() { Ui.Run(Docs.CloseAll); }

        /// <summary>Turns paragraph n's text into an equation (OMath) and selects it.</summary>
        private static void MakeEquation(Word.Document doc, int n)
        {
            Word.Range r = doc.Paragraphs[n].Range;
            // 1 is wdCharacter: moving the end back one character leaves the paragraph mark out,
            // so only the text becomes the equation.
            r.MoveEnd(1, -1);
            doc.OMaths.Add(r);
            Docs.Select(doc, n);
        }

        private static Word.Table AddTable(Word.Document doc, int afterParagraph, int rows, int cols)
        {
            // A new empty paragraph after the anchor gets the GBalritro_标准正文 style, then
            // Tables.Add turns its range into the table.
            doc.Paragraphs[afterParagraph].Range.InsertParagraphAfter();
            doc.Paragraphs[afterParagraph + 1].Style = "GBalritro_标准正文";
            Word.Table t = doc.Tables.Add(doc.Paragraphs[afterParagraph + 1].Range, rows, cols);
            for (int r = 1; r <= rows; r++)
                for (int c = 1; c <= cols; c++) t.Cell(r, c).Range.Text = (r == 1 ? "项目" : "值") + r + c;
            return t;
        }

        [Fact]
        public void FormulaNumberIsChapterBasedAndNumberingAgainDoesNotDuplicate()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|范围", "|按下式计算。", "正文公式|E=mc^2");
                MakeEquation(d, 3);
                return d;
            });
            Ui.Click("btnFormulaNumber");
            Assert.EndsWith("(1)", Ui.Run(() => Docs.Text(doc.Paragraphs[3])));
            // A second click must not add a second number: the text still ends in (1) and, since
            // Split yields one more part than separators, holds exactly one opening parenthesis.
            Ui.Click("btnFormulaNumber");
            string text = Ui.Run(() => Docs.Text(doc.Paragraphs[3]));
            Assert.EndsWith("(1)", text);
            Assert.Equal(1, text.Split('(').Length - 1);
            // The number is a SEQ field named GBFormula, so Word recounts it as formulas change.
            Assert.Contains(Ui.Run(() => doc.Fields.Cast<Word.Field>().Select(f => f.Code.Text).ToList()), c => c.Contains("SEQ GBFormula"));
        }

        [Fact]
        public void FormulaNumberInsideAnAnnexTakesTheAnnexLetter()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|范围", "|正文。", "附录标识|（规范性）计算方法", "附录一级条标题|一般规定", "附录公式|x=y+1", "|其中 x 为结果。");
                MakeEquation(d, 5);
                return d;
            });
            Ui.Click("btnFormulaNumber");
            // Inside the first annex the number takes its letter, giving A.1.
            Assert.EndsWith("(A.1)", Ui.Run(() => Docs.Text(doc.Paragraphs[5])));
        }

        [Fact]
        public void ReferencesFollowTheFormulasWhenAFormulaIsInsertedBefore()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|要求", "正文公式|E=mc^2", "|按式(1)计算。");
                MakeEquation(d, 2);
                return d;
            });
            Ui.Click("btnFormulaNumber");
            Ui.Click("btnFormulaRefs");
            // The reference click turns the typed (1) into a REF field, so the text can follow its
            // formula.
            Assert.Contains(Ui.Run(() => doc.Fields.Cast<Word.Field>().Select(f => f.Code.Text).ToList()), c => c.Contains("REF GBFormulaRef"));
            Ui.Run(() =>
            {
                // A new formula goes above the first: a paragraph after the heading gets the
                // formula style, its text without the mark becomes a=b and then an equation,
                // pushing the old formula to paragraph 3.
                doc.Paragraphs[1].Range.InsertParagraphAfter();
                doc.Paragraphs[2].Style = "GBalritro_正文公式";
                Word.Range r = doc.Paragraphs[2].Range;
                r.MoveEnd(1, -1);
                r.Text = "a=b";
                MakeEquation(doc, 2);
            });
            Ui.Click("btnFormulaNumber");
            Ui.Click("btnFormulaRefs");
            // After renumbering the old formula reads (2), and its REF in paragraph 4 follows to
            // 式(2).
            Assert.EndsWith("(2)", Ui.Run(() => Docs.Text(doc.Paragraphs[3])));
            Assert.Equal("按式(2)计算。", Ui.Run(() => Docs.Text(doc.Paragraphs[4])));
        }

        [Fact]
        public void ShizhongAddsTheWhereBlockAfterTheFormula()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|要求", "正文公式|E=mc^2", "|其余。");
                MakeEquation(d, 2);
                return d;
            });
            Ui.Click("btnShizhong");
            // 式中： follows directly after the formula, and the line after it takes the dash style.
            Assert.Equal("式中：", Ui.Run(() => Docs.Text(doc.Paragraphs[3])));
            Assert.Equal("GBalritro_公式后的破折号", Ui.Run(() => Docs.Style(doc.Paragraphs[4])));
        }

        [Fact]
        public void TableFixGivesTheGbTableFormat()
        {
            Word.Table table = null;
            Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|要求", "|见下表。");
                table = AddTable(d, 2, 3, 2);
                table.Cell(2, 1).Range.Select();
            });
            Ui.Click("btnTableFix");
            Assert.Contains("表格框线", Ui.Dialogs.Single());
            // Cells are set to 9 pt text.
            Assert.Equal(9f, Ui.Run(() => table.Cell(2, 2).Range.Font.Size));
            // -1 is wdBorderTop and 8 is wdLineWidth100pt, so the outer top line is 1 pt.
            Assert.Equal(8, Ui.Run(() => (int)table.Borders[-1].LineWidth));
            // -4 is wdBorderRight and 4 is wdLineWidth050pt; in a two-column table cell (2,1)'s
            // right edge is an inner line of 0.5 pt.
            Assert.Equal(4, Ui.Run(() => (int)table.Cell(2, 1).Borders[-4].LineWidth));
        }

        [Fact]
        public void TableFixKeepsTheNumberOfEveryCaption()
        {
            Word.Document doc = null;
            var tables = new Word.Table[3];
            Ui.Run(() =>
            {
                doc = Docs.New("章标题|要求", "|见表1。", "|见表2。", "|见表3。");
                // Tables are added from the last anchor back, so each insert leaves the anchors
                // still to be used at their paragraph numbers; tables[i] ends up after 见表{i+1}.
                for (int i = 2; i >= 0; i--) tables[i] = AddTable(doc, 2 + i, 2, 2);
            });
            foreach (Word.Table t in tables)
            {
                Ui.Run(() => t.Cell(1, 1).Range.Select());
                Ui.Click("btnTableNumber");
            }
            Ui.Run(() =>
            {
                var captions = Docs.Paragraphs(doc).Where(p => Docs.Style(p) == "GBalritro_正文表标题").ToList();
                // Titles are typed before each caption's text, and the fix that follows must still
                // keep the automatic numbers in order.
                for (int i = 0; i < 3; i++) captions[i].Range.InsertBefore(new[] { "主要参数", "试验条件", "试验结果" }[i]);
                tables[0].Cell(2, 1).Range.Select();
            });
            Ui.Click("btnTableFix");
            // ListString is the number Word generates for the list paragraph, trimmed of its
            // trailing spacing.
            Assert.Equal(new[] { "表1", "表2", "表3" }, Ui.Run(() => Docs.Paragraphs(doc).Where(p => Docs.Style(p) == "GBalritro_正文表标题")
                .Select(p => p.Range.ListFormat.ListString.Trim()).ToArray()));
        }

        [Fact]
        public void TableCaptionsAreNumberedByChapterOrAnnexAndSplitTablesContinue()
        {
            Word.Document doc = null;
            Word.Table body = null, annex = null;
            Ui.Run(() =>
            {
                doc = Docs.New("章标题|要求", "|见表1。", "|", "附录标识|（规范性）数据", "|见表A.1。", "|");
                // The annex table is added first, so adding the body table afterwards does not
                // shift paragraph 6.
                annex = AddTable(doc, 6, 3, 2);
                body = AddTable(doc, 3, 4, 2);
                body.Cell(1, 1).Range.Select();
            });
            Ui.Click("btnTableNumber");
            Ui.Run(() => annex.Cell(1, 1).Range.Select());
            Ui.Click("btnTableNumber");
            Assert.Equal("表1", Ui.Run(() => doc.Paragraphs[3].Range.ListFormat.ListString.Trim()));
            // Counting paragraphs up to the table's start gives the index of the paragraph just
            // before it, the caption.
            int annexCaption = Ui.Run(() => doc.Range(0, annex.Range.Start).Paragraphs.Count);
            Assert.Equal("表A.1", Ui.Run(() => doc.Paragraphs[annexCaption].Range.ListFormat.ListString.Trim()));

            Ui.Run(() => body.Cell(3, 1).Range.Select());
            // Splitting the 4-row body table at row 3 gives three tables in all, and the continued
            // part gets a 表 1（续） caption with a space after 表.
            Ui.Click("btnTableSplit");
            Assert.Equal(3, Ui.Run(() => doc.Tables.Count));
            Assert.Contains(Ui.Run(() => Docs.Paragraphs(doc).Select(Docs.Text).ToList()), t => t == "表 1（续）");
        }

        [Fact]
        public void ASplitAnnexTableCountsEveryTableOfItsAnnex()
        {
            Word.Document doc = null;
            Word.Table first = null, second = null;
            Ui.Run(() =>
            {
                doc = Docs.New("附录标识|（规范性）数据", "|", "附录章标题|试验", "|");
                second = AddTable(doc, 4, 4, 2);
                // Added back to front for the same reason as above, so paragraph 4 stays put when
                // the first table is made.
                first = AddTable(doc, 2, 3, 2);
                first.Cell(1, 1).Range.Select();
            });
            Ui.Click("btnTableNumber");
            Ui.Run(() => second.Cell(1, 1).Range.Select());
            Ui.Click("btnTableNumber");
            Ui.Run(() => second.Cell(3, 1).Range.Select());
            Ui.Click("btnTableSplit");
            // The second table of annex A continues as A.2, so the split's number counts the
            // earlier table in the same annex.
            Assert.Contains(Ui.Run(() => Docs.Paragraphs(doc).Select(Docs.Text).ToList()), t => t == "表 A.2（续）");
        }

        [Fact]
        public void TableNotesAreLetteredWithoutRepeats()
        {
            Word.Table table = null;
            Word.Document doc = null;
            Ui.Run(() =>
            {
                doc = Docs.New("章标题|要求", "|见下表。");
                table = AddTable(doc, 2, 3, 2);
                table.Cell(2, 2).Range.Select();
            });
            Ui.Click("btnTableFootnote");
            Ui.Run(() => table.Cell(3, 2).Range.Select());
            Ui.Click("btnTableFootnote");
            var notes = Ui.Run(() => Docs.Paragraphs(doc).Where(p => Docs.Style(p) == "GBalritro_图表脚注说明").Select(Docs.Text).ToList());
            // The two notes are lettered a) and b) in click order, with no letter used twice.
            Assert.Equal(new[] { "a)", "b)" }, notes.Select(n => n.Substring(0, 2)).ToArray());
            // The first note's mark is placed at the start of cell (2,2).
            Assert.StartsWith("a)", Ui.Run(() => table.Cell(2, 2).Range.Text));
        }

        [Fact]
        public void FigureNumberCaptionsThePictureAbove()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Docs.New("章标题|要求", "|", "|");
                string png = Path.Combine(Env.Temp("pic"), "a.png");
                // A 40×30 bitmap is saved to a temporary file so it can be inserted as a picture.
                using (var bmp = new System.Drawing.Bitmap(40, 30)) bmp.Save(png);
                Word.Range at = d.Paragraphs[2].Range;
                // 1 is wdCollapseStart, so the picture goes in at the start of paragraph 2, and
                // paragraph 3 below it is selected as the caption line.
                at.Collapse(1);
                d.InlineShapes.AddPicture(png, false, true, at);
                Docs.Select(d, 3);
                return d;
            });
            Ui.Click("btnFigureNumber");
            // The caption gets the body figure number 图1 and the figure title style.
            Assert.Equal("图1", Ui.Run(() => doc.Paragraphs[3].Range.ListFormat.ListString.Trim()));
            Assert.Equal("GBalritro_正文图标题", Ui.Run(() => Docs.Style(doc.Paragraphs[3])));
        }
    }
}
