/*
 * Adds the body page of a standard to a Word document reached through late-bound calls. If a body
 * name line already exists, it restores the page break, syncs the name from the cover, reports
 * success and stops. Otherwise it builds an ordered list of text/style seeds and inserts them in
 * one call before the body anchor paragraph. The seeds are always the name line, plus the full
 * chapter skeleton only when the document has no body chapters yet. After a successful insert, it
 * may turn the name line into a STYLEREF field pointing at the cover name, then applies formatting
 * and the page break.
 */
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// 骨架生成：在正文锚点段之前生成正文页——
    /// 标准名称行（封面名称已填好时改为引用封面「文件名称」的域）+ 范围/规范性引用文件/术语和定义等章条骨架，
    /// 引导语按 GB/T 1.1 的固定句式。
    /// 文档里已有正文标准名称行就直接报告跳过。
    /// </summary>
    static partial class SkeletonBuilder
    {
        /// <summary>
        /// Returns true both when the page already exists and when it was generated. It returns
        /// false only when block insertion reports zero or fewer paragraphs, and every path sets
        /// message before returning.
        /// </summary>
        private static bool InsertBodyPage(dynamic doc, out string message)
        {
            message = null;

            // 已有正文标准名称行 = 之前生成过，不重复生成
            int existing = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);
            // A positive result is the index of the found paragraph, so a repeat run succeeds
            // without duplicating the page.
            if (existing > 0)
            {
                BreakBeforeIfNeeded(doc, existing); // 顺手恢复分页
                SyncBodyNameFromCover(doc, true);     // 名称随封面走
                message = "文档里已经有正文页（第 " + existing + " 段是正文首页顶部的标准名称行），没有重复生成。"
                        + "要重做请先删掉那一行。";
                return true;
            }

            // Chooses between the full skeleton and the name line alone, and the existing chapter
            // paragraphs are not edited.
            bool hasChapters = HasBodyChapters(doc);
            List<ParagraphSeed> seeds = new List<ParagraphSeed>();
            // The name line is always the first seed, so it lands at the top of the inserted
            // block.
            seeds.Add(new ParagraphSeed(BodyNameText(doc), "GBalritro_正文标准名称"));

            // Seeds are inserted in list order, and each pairs its text with the style that marks
            // it as a chapter heading, a first-level clause heading or body text.
            if (!hasChapters)
            {
                // 新文档：整页章条骨架，内容为占位提示
                seeds.Add(new ParagraphSeed("范围", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed("本文件规定了×××。　本文件适用于×××。", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("规范性引用文件", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed(NormativeIntro, "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("GB/T 1.1—2020　标准化工作导则　第1部分：标准化文件的结构和起草规则", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("GB/T XXXXX—XXXX　××××（引用文件名称）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("术语和定义", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed(TermsIntro, "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("示例术语", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("example term", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("（给出该术语的定义。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("总体要求", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed("（编写总体要求的具体内容。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("一般要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("具体要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("技术要求", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed("（编写技术要求的具体内容。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("一般要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("具体要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("试验方法", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed("（编写试验方法的具体内容。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("一般要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("具体要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("检验规则", "GBalritro_章标题"));
                seeds.Add(new ParagraphSeed("（编写检验规则的具体内容。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("一般要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写一般要求。）", "GBalritro_标准正文"));
                seeds.Add(new ParagraphSeed("具体要求", "GBalritro_一级条标题"));
                seeds.Add(new ParagraphSeed("（编写具体要求。）", "GBalritro_标准正文"));
            }
            else
            {
                // In this branch seeds holds only the name line, so a single paragraph goes in
                // before the anchor.
                InsertDefaultBodyExtras(doc);
            }

            // 插在正文锚点段之前
            int anchor = BodyAnchor(doc);
            // Any count of zero or less is treated as failure and nothing after this point runs.
            int inserted = WordBridge.InsertBlockBefore(doc, anchor, seeds);
            if (inserted <= 0)
            {
                message = "正文页插入失败（定位到第 " + anchor + " 段之前）。";
                Diag.Log("SkeletonBuilder：" + message);
                return false;
            }
            // 要用域引用封面名称，先确认封面已经填了名称
            bool coverReady = CoverNameFilled(doc);
            // 正文顶部名称行引用封面名称，随封面内容的变化而变化。
            if (coverReady)
            {
                // The name line is found again by its style after insertion instead of being
                // derived from the anchor index.
                int bodyNameIdx = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);
                if (bodyNameIdx > 0)
                {
                    string bodyName = BodyNameText(doc);
                    // bodyName is passed along, and if the field cannot be set the line keeps the
                    // plain cover text already inserted.
                    if (WordBridge.SetParagraphStyleRefField(doc, bodyNameIdx, "GBalritro_文件名称", bodyName))
                        Diag.Log("SkeletonBuilder：正文名称行已插入 STYLEREF 域（引用封面「GBalritro_文件名称」）");
                    else
                        Diag.Log("SkeletonBuilder：STYLEREF 域插入失败，正文名称行保留封面文字副本");
                }
            }
            else
            {
                // With a placeholder cover name the line keeps the text BodyNameText returned, and
                // no field is attempted.
                Diag.Log("SkeletonBuilder：封面名称还是占位提示，正文名称行先放提示语；填好封面名称后离开控件会自动同步");
            }

            // Runs whether or not a field was set.
            ApplyBodyNameFormat(doc);
            // Reuses the anchor index captured before the insertion.
            BreakBeforeIfNeeded(doc, anchor);

            message = (hasChapters
                    ? "已在文档原有的章条之前生成正文页：顶部是居中排的标准名称行，下面接原有的正文（章条内容没有改动）。"
                    : "已生成正文页：顶部是居中排的标准名称行，下面接「1 范围」「2 规范性引用文件」「3 术语和定义」三章"
                      + "（引导语已按 GB/T 1.1 的固定句式写好），"
                      + "并预置了术语条目示例、总体要求、技术要求、试验方法、检验规则等章条骨架与附录 A.1 示例；"
                      + "圆括号/方括号内的内容为占位提示，请逐项替换。")
                + (coverReady ? "名称行是引用封面「GBalritro_文件名称」的域：之后改封面名称，正文行自动跟着变。" : string.Empty);
            return true;
        }
    }
}
