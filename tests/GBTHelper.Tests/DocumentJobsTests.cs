/*
 * Exercises the document-building ribbon buttons, from ribbon loading and style installation
 * through skeleton and single-page builders, page deletion, cover paragraph format and saving
 * under the standard's name, then reads the resulting document through the Word object model.
 * Dialog-driven buttons get Func<Form, bool> callbacks that set controls by text or by field name
 * and press the dialog button through BeginInvoke, so the press is queued until the callback
 * returns. Several tests click a button twice to pin both the action and the message shown when
 * there is nothing left to do. Docs.CloseAll runs on dispose after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>Start, GB styles, new document from a template, cover, pages, save under the standard's name.</summary>
    public class DocumentJobsTests : IDisposable
    {
        public void Dispose() { Ui.Run(Docs.CloseAll); }

        [Fact]
        public void HostLoadsTheRibbonTabWithACallbackAndIconForEveryButton()
        {
            Assert.Equal("标准助手", Ui.Host.TabLabel);
            var ribbon = Ui.Host.Ribbon.GetType();
            // Every control with an OnAction must name a method that reflection finds on the
            // ribbon's type; GetMethod with only a name searches public methods.
            foreach (var c in Ui.Host.AllControls().Where(c => c.OnAction != null))
            {
                Assert.NotNull(ribbon.GetMethod(c.OnAction));
                // Mono cannot make the OLE picture the callback hands Word, so the icon is checked where it is drawn.
                Assert.True(Ui.Run(() => global::GBTHelper.Ui.RibbonIcons.Get(c.Id)) != null, c.Id);
            }
        }

        [Fact]
        public void GuideAndProbeHostShowTheirText()
        {
            Ui.Click("btnGuide");
            Assert.Contains("推荐流程", Ui.Dialogs.Single());
            Ui.Click("btnProbeHost");
            // The expected host name comes from WordBridge.HostName itself, so the test follows
            // whichever host the bridge reports.
            Assert.Contains("宿主：" + WordBridge.HostName, Ui.Dialogs.Single());
        }

        [Fact]
        public void IconsAutorunWritesTheSheetOfEveryIcon()
        {
            // RunAutoAction is a non-public instance method, so explicit binding flags are needed
            // to find it before invoking it with the action name icons.
            var run = Ui.Host.Ribbon.GetType().GetMethod("RunAutoAction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Ui.Run(() => run.Invoke(Ui.Host.Ribbon, new object[] { "icons" }));
            string sheet = Path.Combine(AppPaths.Root, "export", "icons.png");
            // The sheet must exceed 200 pixels each way; the using block disposes the image, which
            // Image.FromFile keeps locked on the file until then.
            using (var image = System.Drawing.Image.FromFile(sheet)) Assert.True(image.Width > 200 && image.Height > 200);
        }

        [Fact]
        public void InstallStylesCreatesTheGbStylesAndASecondClickFindsThemThere()
        {
            Word.Document doc = Ui.Run(() => Ui.App.Documents.Add());
            Ui.Click("btnInstallStyles");
            // Counts styles whose local name starts with GBalritro_, compared ordinally so culture
            // rules play no part.
            int gb = Ui.Run(() => doc.Styles.Cast<Word.Style>().Count(s => s.NameLocal.StartsWith("GBalritro_", StringComparison.Ordinal)));
            // 60 is a floor, not an exact count, so adding styles later keeps the test passing.
            Assert.True(gb >= 60, gb + " GB styles");
            // The second click runs on a document that already has the styles, so the only result
            // checked is the up-to-date message.
            Ui.Click("btnInstallStyles");
            Assert.Contains("已是最新", Ui.Dialogs.Single());
        }

        [Fact]
        public void ApplyStyleSetsTheSelectedParagraphsStyleAndInstallsTheStylesFirst()
        {
            Word.Document doc = Ui.Run(() =>
            {
                Word.Document d = Ui.App.Documents.Add();
                // \r separates paragraphs, giving one paragraph for each of the two style buttons.
                d.Content.Text = "范围\r一般要求";
                Docs.Select(d, 1);
                return d;
            });
            // The new document has no GB styles yet, so this click must install them before it can
            // apply the chapter style.
            Ui.Click("styChapter");
            Ui.Run(() => Docs.Select(doc, 2));
            Ui.Click("styClause1");
            Assert.Equal("GBalritro_章标题", Ui.Run(() => Docs.Style(doc.Paragraphs[1])));
            // The shown text includes the list number, so 1 and 1.1 confirm the chapter and
            // first-level clause numbering the styles carry.
            Assert.Equal("1 范围", Ui.Run(() => Docs.Shown(doc.Paragraphs[1])));
            Assert.Equal("1.1 一般要求", Ui.Run(() => Docs.Shown(doc.Paragraphs[2])));
        }

        [Fact]
        public void BuildSkeletonMakesCoverContentsForewordBodyAndAnnexFromTheChosenTemplate()
        {
            // The choice dialog shows every option and both buttons, opens on the checked option, and takes a later option.
            bool whole = false, focused = false;
            Func<Form, bool> pick = f =>
            {
                var controls = Ui.All(f).Where(c => c is RadioButton || c is Button).ToList();
                // The 8 controls are the radio buttons and buttons together; each one's bounds are
                // mapped to screen and back to form coordinates and must lie inside the client
                // area.
                whole = controls.Count == 8 && controls.All(c => f.ClientRectangle.Contains(f.RectangleToClient(c.RectangleToScreen(c.ClientRectangle))));
                // The pattern match binds the active control as a radio button and then requires
                // it to be checked.
                focused = f.ActiveControl is RadioButton first && first.Checked;
                controls.OfType<RadioButton>().First(r => r.Text == "团体标准").Checked = true;
                f.BeginInvoke((MethodInvoker)delegate { controls.OfType<Button>().First(b => b.Text == "开始").PerformClick(); });
                return true;
            };
            Ui.Click("btnBuildSkeleton", pick);
            Word.Document doc = Ui.Run(() => Ui.App.ActiveDocument);
            Assert.True(whole && focused);
            var shown = Ui.Run(() => Docs.Paragraphs(doc).Select(Docs.Shown).ToList());
            Assert.Contains("团体标准", shown);
            // A shown line starting with T/ is the group-standard code, tying the cover to the
            // 团体标准 choice.
            Assert.Contains(shown, s => s.StartsWith("T/", StringComparison.Ordinal));
            Assert.Contains("目次", shown);
            Assert.Contains("前言", shown);
            Assert.Contains("1 范围", shown);
            Assert.Contains(shown, s => s.StartsWith("附录A", StringComparison.Ordinal));
            Assert.Equal(1, Ui.Run(() => doc.TablesOfContents.Count));
            // Only date content controls are compared; their tags are sorted so document order
            // does not matter, and the type is compared as int across interop.
            Assert.Equal(new[] { "GBTHelper/ImplDate", "GBTHelper/PublishDate" },
                Ui.Run(() => doc.ContentControls.Cast<Word.ContentControl>().Where(c => (int)c.Type == (int)Word.WdContentControlType.wdContentControlDate).Select(c => c.Tag).OrderBy(t => t).ToArray()));
        }

        [Fact]
        public void CoverParagraphWritesBackTheConfirmedLineSpacingAndAlignment()
        {
            Word.Document doc = Docs.Skeleton();
            // Paragraph 7 is the skeleton cover paragraph this test formats; the index depends on
            // the skeleton's layout.
            Ui.Run(() => Docs.Select(doc, 7));
            Func<Form, bool> confirm = f =>
            {
                // By the assertions below, _rule index 4 gives double spacing and _align index 2
                // gives centred alignment; _scope index 0 picks the first scope.
                Ui.Field<ComboBox>(f, "_scope").SelectedIndex = 0;
                Ui.Field<ComboBox>(f, "_rule").SelectedIndex = 4;
                Ui.Field<ComboBox>(f, "_align").SelectedIndex = 2;
                f.BeginInvoke((MethodInvoker)delegate { Ui.All(f).OfType<Button>().First(b => b.Text == "确定").PerformClick(); });
                return true;
            };
            Ui.Click("btnCoverParagraph", confirm);
            Assert.Equal(Word.WdLineSpacing.wdLineSpaceDouble, Ui.Run(() => (Word.WdLineSpacing)doc.Paragraphs[7].Format.LineSpacingRule));
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, Ui.Run(() => (Word.WdParagraphAlignment)doc.Paragraphs[7].Alignment));
        }

        [Fact]
        public void BuildPageOnceAndDeleteItOnce()
        {
            Word.Document doc = Docs.Skeleton();
            Func<bool> hasIntro = () => Ui.Run(() => Docs.Paragraphs(doc).Any(p => Docs.Text(p) == "引言"));
            // 2 is wdStatisticPages; this count is the baseline for the one page the intro must
            // add.
            int pages = Ui.Run(() => doc.ComputeStatistics(2));
            Ui.Click("btnPage_intro");
            Assert.True(hasIntro());
            // 引言 joins the front matter's section (Roman page numbers) on one page of its own.
            Func<string, int> section = text => Ui.Run(() => Docs.Paragraphs(doc).First(p => Docs.Text(p) == text).Range.Sections[1].Index);
            Assert.Equal(section("前言"), section("引言"));
            Assert.Equal(pages + 1, Ui.Run(() => doc.ComputeStatistics(2)));
            Ui.Click("btnPage_intro");
            Assert.Contains("已经有引言页", Ui.Dialogs.Single());
            // Deletion asks for confirmation first; the next delete finds no intro and says so.
            Ui.Click("btnDel_intro", "Yes");
            Assert.False(hasIntro());
            Ui.Click("btnDel_intro");
            Assert.Contains("没有找到", Ui.Dialogs.Single());
        }

        [Fact]
        public void ContentsPageGoesBeforeADraftThatHasNoPagesYet()
        {
            Word.Document doc = Ui.Run(() => Docs.New("|甲", "|乙", "|丙"));
            Ui.Click("btnPage_toc");
            // The filter keeps the one-character lines and 目次, dropping whatever else the contents
            // page adds, so the array shows 目次 placed before the existing text.
            Assert.Equal(new[] { "目次", "甲", "乙", "丙" }, Ui.Run(() => Docs.Paragraphs(doc).Select(Docs.Text).Where(t => t.Length == 1 || t == "目次").ToArray()));
        }

        [Fact]
        public void PagesBuiltOneByOneOnABlankDocumentEachFollowTheWholePreviousPage()
        {
            Word.Document doc = Ui.Run(() => Ui.App.Documents.Add());
            // On a blank document the cover is built first with the 国家标准 choice, then each page
            // button runs in order, each page following the previous one.
            Ui.Click("btnPage_cover", "国家标准", "开始");
            foreach (string page in new[] { "btnPage_toc", "btnPage_foreword", "btnPage_intro", "btnPage_body" }) Ui.Click(page);
            string path = Ui.Run(() => Docs.Save(doc, "pages.docx"));
            // 0 is wdDoNotSaveChanges; reopening the saved file checks what was written to disk
            // rather than the open document.
            doc = Ui.Run(() => { doc.Close(0); return Ui.App.Documents.Open(path); });
            // The last paragraph of section 1 must be the cover's ×××发布 line, so no later page
            // went into the cover's section.
            Assert.Equal("×××发布", Ui.Run(() => Docs.Text(doc.Sections[1].Range.Paragraphs.Last)));
            Assert.Equal(1, Ui.Run(() => doc.TablesOfContents.Count));
            List<string> texts = Ui.Run(() => Docs.Paragraphs(doc).Select(Docs.Text).ToList());
            // next returns the paragraph right after a title's first occurrence; a missing title
            // gives IndexOf -1 and so reads paragraph 0.
            Func<string, string> next = title => texts[texts.IndexOf(title) + 1];
            // The paragraph after 目次 must be the contents table's first paragraph, so the table
            // sits directly under its title.
            Assert.Equal(Ui.Run(() => Docs.Text(doc.TablesOfContents[1].Range.Paragraphs[1])), next("目次"));
            Assert.StartsWith("本文件按照 GB/T 1.1", next("前言"));
            // The intro page keeps one empty paragraph after its title.
            Assert.Equal("", next("引言"));
            // LastIndexOf finds the body's 标准名称 line, which must be followed by the 范围 chapter.
            Assert.Equal("范围", texts[texts.LastIndexOf("标准名称") + 1]);
        }

        [Fact]
        public void DeleteAnnexPageTakesItsTablesWithIt()
        {
            Word.Document doc = Docs.Skeleton();
            Ui.Run(() =>
            {
                int annex = Docs.IndexOf(doc, p => Docs.Style(p) == "GBalritro_附录标识");
                // The 2×2 table goes two paragraphs below the annex heading, inside the annex the
                // delete then removes.
                doc.Tables.Add(doc.Paragraphs[annex + 2].Range, 2, 2);
            });
            Assert.Equal(1, Ui.Run(() => doc.Tables.Count));
            Ui.Click("btnDel_annex", "Yes");
            Assert.Equal(0, Ui.Run(() => doc.Tables.Count));
            // -1 means no paragraph with the annex heading style remains.
            Assert.Equal(-1, Ui.Run(() => Docs.IndexOf(doc, p => Docs.Style(p) == "GBalritro_附录标识")));
        }

        [Fact]
        public void SaveAsStandardNameProposesTheCoverNameAndReopensTheSavedFile()
        {
            Word.Document doc = Docs.Skeleton();
            string folder = Env.Temp("save");
            Ui.Run(() =>
            {
                // SaveAs2 gives the draft a folder, which the renamed file is expected to share;
                // doc is then re-read from ActiveDocument before the StdName control gets its
                // text.
                doc.SaveAs2(Path.Combine(folder, "draft.docx"));
                doc = Ui.App.ActiveDocument;
                doc.ContentControls.Cast<Word.ContentControl>().First(c => c.Tag == "StdName").Range.Text = "饲料添加剂　维生素A";
            });
            Ui.Click("btnSaveAsName", "Save");
            // The file name is the cover name with its full-width space kept, in the draft's
            // folder.
            string saved = Path.Combine(folder, "饲料添加剂　维生素A.docx");
            Assert.True(File.Exists(saved));
            // The active document must now be the newly saved file.
            Assert.Equal(saved, Ui.Run(() => Ui.App.ActiveDocument.FullName));
            Assert.Contains(Ui.Run(() => Docs.Paragraphs(Ui.App.ActiveDocument).Select(Docs.Text).ToList()), t => t == "饲料添加剂　维生素A");
        }

        [Fact]
        public void SaveAsStandardNameRefusesWhileTheNameIsStillThePlaceholder()
        {
            Docs.Skeleton();
            Ui.Click("btnSaveAsName");
            Assert.Contains("占位", Ui.Dialogs.Single());
        }

        [Fact]
        public void ProtectLayoutShowsItsNotice()
        {
            Docs.Skeleton();
            Ui.Click("btnProtectLayout");
            Assert.Contains("没有锁定功能", Ui.Dialogs.Single());
        }

        [Fact]
        public void LeavingTheCoverNameSyncsTheBodyNameLineOfAReopenedDocument()
        {
            Word.Document doc = Docs.Skeleton();
            Ui.Run(() =>
            {
                string path = Docs.Save(doc, "draft.docx");
                doc.Close(0);
                // Reopening from disk makes the sync run on a saved and reloaded document.
                doc = Ui.App.Documents.Open(path);
                Word.ContentControl name = doc.ContentControls.Cast<Word.ContentControl>().First(c => c.Tag == "StdName");
                // The cursor starts inside the StdName control, its text changes, and selecting
                // the last paragraph then moves the cursor out of the control.
                doc.Range(name.Range.Start, name.Range.Start).Select();
                name.Range.Text = "饲料添加剂　维生素A";
                Docs.Select(doc, doc.Paragraphs.Count);
            });
            // The body's name line is found by its style, not by position.
            int bodyName = Ui.Run(() => Docs.IndexOf(doc, p => Docs.Style(p) == "GBalritro_正文标准名称"));
            Assert.Equal("饲料添加剂　维生素A", Ui.Run(() => Docs.Text(doc.Paragraphs[bodyName])));
        }
    }
}
