/*
 * Copies the cover block of a bundled template to the start of the open Word document. If a cover
 * already exists, it does nothing. Otherwise it opens the template read-only, pastes the
 * template's cover paragraphs with formatting at position 0, and closes the template again. The
 * number of inserted paragraphs then bounds the date-picker conversion. It also places a section
 * break after the cover when the paste brought no new section.
 */
using System;
using System.Linq;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static bool InsertCoverPage(dynamic doc, TemplateInfo info, out string message)
        {
            // An existing cover counts as success, so clicking the button again does not add a
            // second copy.
            if (HasCoverPage(doc))
            {
                message = "文档开头已经有一页封面（带标准标志、标准称谓、ICS、编号等字段），没有重复生成。如需重做，先把原有封面整页删掉再点本按钮。";
                return true;
            }
            // With no template given, the first library entry is used.
            if (info == null) info = TemplateLibrary.All[0];

            string path;
            string err;
            try { path = TemplateLibrary.Ensure(info); }
            catch (Exception ex) { message = "释放模板失败：" + ex.Message; return false; }

            dynamic template = WordBridge.OpenReadOnly(path, out err);
            if (template == null) { message = err; return false; }

            int parasBefore;
            int userSectionsBefore;
            int parasAfter;
            int coverParaCount = 0;
            float[] coverPageSetup = null;
            try
            {
                // Counts are taken before the paste so that the inserted amount can be worked out
                // afterwards.
                parasBefore = (int)doc.Paragraphs.Count;
                userSectionsBefore = (int)doc.Sections.Count;
                coverParaCount = CoverBlockEnd(template);
                if (coverParaCount < 1) { message = "模板里没有找到封面内容。"; return false; }
                coverPageSetup = ReadPageSetup(template);

                // Word paragraphs are numbered from 1. If CoverBlockEnd returns 20, this range
                // spans template paragraphs 1 to 20.
                dynamic coverRange = template.Range(template.Paragraphs[1].Range.Start, template.Paragraphs[coverParaCount].Range.End);
                // Range(0,0) is empty, so setting FormattedText inserts the cover before the
                // existing content instead of replacing it.
                doc.Range(0, 0).FormattedText = coverRange.FormattedText;

                parasAfter = (int)doc.Paragraphs.Count;
                Diag.Log(string.Format("SkeletonBuilder：已照搬「{0}」模板封面 {1} 段（文档节数 {2} → {3}）",
                    info.DisplayName, coverParaCount, userSectionsBefore, (int)doc.Sections.Count));
            }
            catch (Exception ex)
            {
                message = "复制模板封面失败：" + ex.Message;
                Diag.Log("SkeletonBuilder：" + message);
                return false;
            }
            finally
            {
                // This runs on every exit from the try, including the early return when no cover
                // is found.
                WordBridge.CloseQuietly(template);
            }

            // For example, 35 paragraphs before and 55 after gives 20 inserted paragraphs, which
            // limits the date scan and places the break.
            int insertedCount = parasAfter - parasBefore;
            if (insertedCount <= 0)
            {
                message = "封面复制失败：模板内容没有进入文档。";
                return false;
            }

            int dateCount = BuildDateInputs(doc, 1, insertedCount);

            int userSectionsAfter = (int)doc.Sections.Count;
            // If the paste added no section, the cover still shares the body's section, so a break
            // is inserted after its last paragraph.
            if (userSectionsAfter <= userSectionsBefore)
            {
                WordBridge.InsertSectionBreakAfter(doc, insertedCount, out err);
                ApplyCoverPageSetup(doc, coverPageSetup, insertedCount);
            }

            MarkCoverPublisher(doc);
            WordBridge.NormalizeCoverPublisherTable(doc);

            message = "已照搬「" + info.DisplayName + "」模板的封面（共 " + insertedCount + " 行）：标准标志、标准称谓、ICS、CCS、标准编号、被代替编号、中英文名称、一致性程度、发布/实施日期与发布单位，与「按模板新建」出来的封面完全一致" +
                      (dateCount > 0 ? "；发布/实施日期已按 GB/T 1.1 封面格式（YYYY-MM-DD）做成日期选择器，并预填了今天的日期" : "") +
                      "。封面自成一节，不会带上正文页眉。";
            return true;
        }
    }
}
