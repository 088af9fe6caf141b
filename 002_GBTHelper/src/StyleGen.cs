/*
 * Builds the document's national-standard paragraph styles from a fixed definition table and ties
 * the numbered ones to multi-level list templates. EnsureStandardStyles walks the table from
 * Definitions and creates only styles the document lacks. It then sets each new style's
 * next-paragraph style and finally calls LinkNumbering. LinkNumbering builds one list template per
 * list name and formats its levels through LevelFormat and Join. The order matters: base and
 * next-paragraph settings refer to styles by name, and linking a list level to a style needs that
 * style to exist.
 */
using System;
using System.Collections.Generic;
using GBTHelper.Core;

namespace GBTHelper
{
    /// <summary>
    /// 在文档里建齐「国标样式」（GBalritro_*）：字体、字号、缩进、段间距、大纲级别，
    /// 以及章条、附录、引言的多级自动编号。正文字体与字号取自 <see cref="GbtSpec.Current"/>。
    /// 已有的样式不动；返回时 count 为文档里国标样式的总数。
    /// </summary>
    internal static class StyleGen
    {
        /// <summary>
        /// Holds one style's settings. Name and Base are written without the prefix and gain
        /// StyleNames.Prefix in Definitions. Indents are in character widths, spacing is in points,
        /// and Level picks the numbering level inside the List template.
        /// </summary>
        private sealed class Def
        {
            public string Name;
            public string Base;
            public bool Character;
            public bool Heading;          // 标题字体（黑体）
            public double Size;           // 0：正文字号
            public bool Bold;
            public int Align;             // WdParagraphAlignment
            public double FirstChars;     // 首行缩进（字）
            public double LeftChars;      // 左缩进（字）
            public double Before;         // 段前（磅）
            public double After;          // 段后（磅）
            public int Outline = 10;      // wdOutlineLevelBodyText
            public bool KeepNext;
            public bool PageBreak;
            public string List;           // 编号列表
            public int Level;             // 编号级别（1 起）
        }

        /// <summary>
        /// Chinese ordinals for the five subclause depths; their position decides the numbering
        /// level each generated style gets.
        /// </summary>
        private static readonly string[] Levels = { "一级", "二级", "三级", "四级", "五级" };

        /// <summary>
        /// Returns a fresh list on each call. The add helper prefixes Name and Base, so every later
        /// lookup and reference uses the full style name.
        /// </summary>
        private static List<Def> Definitions()
        {
            double body = GbtSpec.Current.BodySizePt;
            var d = new List<Def>();
            Action<Def> add = x => { x.Name = StyleNames.Prefix + x.Name; if (x.Base != null) x.Base = StyleNames.Prefix + x.Base; d.Add(x); };

            add(new Def { Name = "标准正文", Align = 3, FirstChars = 2 });
            // 章、条（正文）、附录、引言的标题与无标题条
            add(new Def { Name = "章标题", Heading = true, Before = 7.8, After = 7.8, Outline = 1, KeepNext = true, List = "GBHeading", Level = 1 });
            add(new Def { Name = "附录章标题", Heading = true, Before = 7.8, After = 7.8, Outline = 1, KeepNext = true, List = "GBAnnex", Level = 2 });
            // Generates a titled and an untitled clause style for each of three zones and five
            // depths, 30 styles in all. For example, zone "附录" with i = 0 gives "附录一级条标题" on list
            // GBAnnex, level 2, outline level 2. The main-text zone uses an empty prefix and list
            // GBHeading.
            foreach (string zone in new[] { string.Empty, "引言", "附录" })
            {
                for (int i = 0; i < Levels.Length; i++)
                {
                    string list = zone.Length == 0 ? "GBHeading" : zone == "引言" ? "GBIntro" : "GBAnnex";
                    int level = i + 2;
                    add(new Def { Name = zone + Levels[i] + "条标题", Heading = true, Before = 7.8, After = 7.8, Outline = i + 2, KeepNext = true, List = list, Level = level });
                    add(new Def { Name = zone + Levels[i] + "无标题", Base = "标准正文", Align = 3, List = list, Level = level });
                }
            }
            // The annex marker takes GBAnnex level 1, formatted "附录%1", so deeper GBAnnex levels
            // begin with its %1 value.
            add(new Def { Name = "附录标识", Heading = true, Align = 1, Outline = 1, KeepNext = true, PageBreak = true, List = "GBAnnex", Level = 1 });
            add(new Def { Name = "附录前", Heading = true, Align = 1, KeepNext = true });
            add(new Def { Name = "附录标题", Heading = true, Align = 1, After = 15.6, KeepNext = true });
            add(new Def { Name = "附录", Base = "标准正文" });
            add(new Def { Name = "术语条一", Heading = true, Outline = 2, KeepNext = true, List = "GBHeading", Level = 2 });
            add(new Def { Name = "术语条二", Base = "标准正文" });
            // 前置与后置要素的标题
            add(new Def { Name = "目录标题", Heading = true, Size = 16, Align = 1, Before = 24, After = 18, PageBreak = true });
            add(new Def { Name = "前言、引言标题", Heading = true, Size = 16, Align = 1, Before = 24, After = 18, Outline = 1, PageBreak = true });
            add(new Def { Name = "引言标题", Heading = true, Size = 16, Align = 1, Before = 24, After = 18, Outline = 1, PageBreak = true });
            add(new Def { Name = "前言", Base = "标准正文" });
            add(new Def { Name = "引言", Base = "标准正文" });
            add(new Def { Name = "参考文献标题", Heading = true, Align = 1, Before = 7.8, After = 15.6, Outline = 1, PageBreak = true });
            add(new Def { Name = "索引标题", Heading = true, Align = 1, Before = 7.8, After = 15.6, Outline = 1, PageBreak = true });
            add(new Def { Name = "参考文献条目", Base = "标准正文", FirstChars = 0, List = "GBBibliography", Level = 1 });
            add(new Def { Name = "正文标准名称", Heading = true, Size = 16, Align = 1, Before = 24, After = 30, PageBreak = true });
            add(new Def { Name = "标准名称标题", Heading = true, Size = 16, Align = 1, Before = 24, After = 30 });
            // 封面
            add(new Def { Name = "封面", Align = 0 });
            add(new Def { Name = "标准标志", Heading = true, Size = 48, Bold = true, Align = 2 });
            add(new Def { Name = "标准称谓", Size = 26, Align = 1, Before = 12 });
            add(new Def { Name = "ICS", Heading = true, Align = 0 });
            add(new Def { Name = "封面标准分类号", Heading = true, Align = 0 });
            add(new Def { Name = "文件编号", Heading = true, Size = 14, Align = 2 });
            add(new Def { Name = "替换文件编号", Align = 2 });
            add(new Def { Name = "文件名称", Heading = true, Size = 26, Align = 1, Before = 120, After = 24 });
            add(new Def { Name = "封面标准英文名称", Size = 14, Align = 1 });
            add(new Def { Name = "封面发布日期", Heading = true, Size = 14, Align = 0 });
            add(new Def { Name = "封面实施日期", Heading = true, Size = 14, Align = 2 });
            add(new Def { Name = "其他发布日期", Heading = true, Size = 14, Align = 0 });
            add(new Def { Name = "其他实施日期", Heading = true, Size = 14, Align = 2 });
            add(new Def { Name = "其他发布部门", Heading = true, Size = 16, Align = 1 });
            // 图、表、公式
            add(new Def { Name = "正文表标题", Heading = true, Align = 1, Before = 3, After = 3, KeepNext = true, List = "GBTable", Level = 1 });
            // Annex table and figure captions use GBAnnex levels 8 and 9, outside the clause
            // depths 2 to 6 used above, so they can count on their own within each annex.
            add(new Def { Name = "附录表标题", Heading = true, Align = 1, Before = 3, After = 3, KeepNext = true, List = "GBAnnex", Level = 8 });
            add(new Def { Name = "正文图标题", Heading = true, Align = 1, Before = 3, After = 3, List = "GBFigure", Level = 1 });
            add(new Def { Name = "附录图标题", Heading = true, Align = 1, Before = 3, After = 3, List = "GBAnnex", Level = 9 });
            add(new Def { Name = "表格续", Heading = true, Align = 1, KeepNext = true });
            add(new Def { Name = "表格", Size = 9, Align = 1 });
            add(new Def { Name = "正文公式", Align = 1 });
            add(new Def { Name = "附录公式", Align = 1 });
            add(new Def { Name = "公式后的破折号", Base = "标准正文", FirstChars = 0, LeftChars = 2 });
            // 注、示例、脚注、列项
            add(new Def { Name = "注：", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "注×：", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "注后", Size = 9, Align = 3, LeftChars = 4 });
            add(new Def { Name = "注X后", Size = 9, Align = 3, LeftChars = 4 });
            add(new Def { Name = "英文注：", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "英文注×：", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "示例：", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "条文脚注", Size = 9, Align = 3 });
            add(new Def { Name = "脚注内容", Size = 9, Align = 3 });
            add(new Def { Name = "图表脚注", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "图表脚注内容", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "图表脚注说明", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "英文图表脚注", Size = 9, Align = 3, LeftChars = 2 });
            add(new Def { Name = "破折号列项", Base = "标准正文", FirstChars = 0, LeftChars = 2, List = "GBDash", Level = 1 });
            add(new Def { Name = "一级项", Base = "标准正文", FirstChars = 0, LeftChars = 2, List = "GBItem", Level = 1 });
            add(new Def { Name = "二级项", Base = "标准正文", FirstChars = 0, LeftChars = 4, List = "GBItem", Level = 2 });
            add(new Def { Name = "三级项", Base = "标准正文", FirstChars = 0, LeftChars = 6, List = "GBItem", Level = 3 });
            return d;
        }

        /// <summary>各编号列表的级别格式：列表名 → 级别 → (编号格式, 编号样式 WdListNumberStyle)。</summary>
        private static string[] LevelFormat(string list, int level)
        {
            switch (list)
            {
                // Main-text headings number every level from 1 down; for example, level 3 gives
                // "%1.%2.%3".
                case "GBHeading":
                    return new[] { Join(level, 1), "0" };
                // Introduction headings leave out level 1 and prefix "0."; for example, level 3
                // gives "0.%2.%3".
                case "GBIntro":
                    return new[] { level == 1 ? "0" : "0." + Join(level, 2), "0" };
                case "GBAnnex":   // 8、9 级：附录内的表号、图号（A.1 起，每个附录重新起编）
                    return level == 1 ? new[] { "附录%1", "3" } : level == 8 ? new[] { "表%1.%8", "0" } : level == 9 ? new[] { "图%1.%9", "0" } : new[] { Join(level, 1), "0" };
                case "GBTable":
                    return new[] { "表%1", "0" };
                case "GBFigure":
                    return new[] { "图%1", "0" };
                case "GBBibliography":
                    return new[] { "[%1]", "0" };
                case "GBDash":
                    return new[] { "——", "23" };
                // Of the lists in the definition table, only GBItem reaches here. Level 1 shows
                // "%1)", level 2 shows "%2)", and every deeper level shows the same fixed bullet.
                default: // GBItem：a)  1)  ·
                    return level == 1 ? new[] { "%1)", "4" } : level == 2 ? new[] { "%2)", "0" } : new[] { "·", "23" };
            }
        }

        /// <summary>
        /// Builds a dotted chain of level placeholders from "from" through "level"; for example,
        /// Join(4, 2) gives "%2.%3.%4". When from exceeds level, the result is empty.
        /// </summary>
        private static string Join(int level, int from)
        {
            var parts = new List<string>();
            for (int i = from; i <= level; i++) parts.Add("%" + i);
            return string.Join(".", parts.ToArray());
        }

        /// <summary>
        /// Returns false only for a null document, or when some creation failed and no prefixed
        /// style exists afterwards. Partial failures are logged and still return true.
        /// </summary>
        public static bool EnsureStandardStyles(dynamic doc, out int count, out string error)
        {
            count = 0;
            error = null;
            if (doc == null)
            {
                error = "当前没有打开的文档。";
                return false;
            }
            var spec = GbtSpec.Current;
            var created = new List<string>();
            var failed = new List<string>();
            var defs = Definitions();
            dynamic styles = doc.Styles;
            foreach (Def def in defs)
            {
                // An existing style with the same name is left as it is, even if its settings
                // differ. It is not added to created, so the later passes skip it too.
                if (Exists(doc, def.Name)) continue;
                try
                {
                    // An exception at any step here moves the name to failed and skips to the next
                    // definition, so created holds only fully configured styles.
                    dynamic style = styles.Add(def.Name, def.Character ? 2 : 1); // wdStyleTypeCharacter / wdStyleTypeParagraph
                    if (def.Base != null) style.BaseStyle = def.Base;
                    double size = def.Size > 0 ? def.Size : spec.BodySizePt;
                    dynamic font = style.Font;
                    font.NameFarEast = def.Heading ? spec.HeadingFamily : spec.BodyFamily;
                    font.NameAscii = "Times New Roman";
                    font.NameOther = "Times New Roman";
                    font.Size = size;
                    // Word's COM interface takes -1 as true for these flags, so each bool becomes
                    // -1 or 0.
                    font.Bold = def.Bold ? -1 : 0;
                    dynamic pf = style.ParagraphFormat;
                    pf.Alignment = def.Align;
                    // Indents are character count times the style's own size in points; with a
                    // 10.5 pt size, FirstChars = 2 gives a 21 pt first-line indent.
                    pf.FirstLineIndent = (float)(def.FirstChars * size);
                    pf.LeftIndent = (float)(def.LeftChars * size);
                    pf.RightIndent = 0f;
                    pf.SpaceBefore = (float)def.Before;
                    pf.SpaceAfter = (float)def.After;
                    // Every created style gets the spec's body line-spacing rule, headings
                    // included.
                    pf.LineSpacingRule = GbtSpec.LineRuleValue(spec.BodyLineRule);
                    pf.OutlineLevel = def.Outline;
                    pf.KeepWithNext = def.KeepNext ? -1 : 0;
                    pf.PageBreakBefore = def.PageBreak ? -1 : 0;
                    created.Add(def.Name);
                }
                catch (Exception ex)
                {
                    failed.Add(def.Name);
                    Diag.Log("StyleGen：建样式「" + def.Name + "」失败：" + ex.Message);
                }
            }
            // 下一段样式：标题之后接正文
            foreach (Def def in defs)
            {
                // Runs as a separate pass after creation and touches only paragraph styles made in
                // this call. Non-heading styles continue with themselves as the next style.
                // Failures here are logged and ignored.
                if (!created.Contains(def.Name) || def.Character) continue;
                try { styles[def.Name].NextParagraphStyle = def.Heading ? StyleNames.Prefix + "标准正文" : def.Name; }
                catch (Exception ex) { Diag.Log("静默忽略 [StyleGen 设下一段样式失败]：" + def.Name + "：" + ex.Message); }
            }
            // Numbering is linked last, once every style a list level will name exists.
            LinkNumbering(doc, defs, created);
            count = WordBridge.CountStandardStyles(doc);
            Diag.Log("StyleGen：新建 " + created.Count + " 个国标样式，文档现有 " + count + " 个" + (failed.Count > 0 ? "，失败 " + failed.Count + " 个" : string.Empty));
            // Failures together with count == 0 means no usable style exists; for example, every
            // creation failed in a document that had no prefixed styles before.
            if (failed.Count > 0 && count == 0)
            {
                error = "建样式失败：" + string.Join("、", failed.ToArray());
                return false;
            }
            return true;
        }

        /// <summary>新建的样式挂到各自的多级编号列表上（每个列表一个列表模板）。</summary>
        private static void LinkNumbering(dynamic doc, List<Def> defs, List<string> created)
        {
            // Keeps one template per list name, created for the first newly created style that
            // uses it; a list whose styles all existed before gets no new template.
            var lists = new Dictionary<string, dynamic>(StringComparer.Ordinal);
            foreach (Def def in defs)
            {
                if (def.List == null || !created.Contains(def.Name)) continue;
                try
                {
                    dynamic template;
                    if (!lists.TryGetValue(def.List, out template))
                    {
                        // Added as an outline-numbered template named after the list, so its
                        // levels can carry numbering for linked styles.
                        template = doc.ListTemplates.Add(true, def.List);
                        lists[def.List] = template;
                    }
                    // Each definition formats only its own level of the shared template; levels
                    // that no created style uses keep the template's defaults.
                    dynamic level = template.ListLevels[def.Level];
                    string[] format = LevelFormat(def.List, def.Level);
                    level.NumberFormat = format[0];
                    level.NumberStyle = int.Parse(format[1]);
                    level.TrailingCharacter = 1; // wdTrailingSpace
                    level.NumberPosition = 0f;
                    level.TextPosition = 0f;
                    level.StartAt = 1;
                    // ResetOnHigher = 1 restarts the annex table and figure levels after each
                    // level-1 entry, that is, each annex marker, so counting begins again at 1 in
                    // every annex.
                    if (def.Level >= 8) level.ResetOnHigher = 1;
                    // Linking the style makes paragraphs in that style pick up this level's number
                    // automatically.
                    level.LinkedStyle = def.Name;
                }
                catch (Exception ex) { Diag.Log("StyleGen：样式「" + def.Name + "」挂编号失败：" + ex.Message); }
            }
        }

        /// <summary>
        /// A missing style makes the indexer throw; any exception, not only a missing name, is
        /// taken to mean the style does not exist.
        /// </summary>
        private static bool Exists(dynamic doc, string name)
        {
            try
            {
                doc.Styles[name].NameLocal.ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
