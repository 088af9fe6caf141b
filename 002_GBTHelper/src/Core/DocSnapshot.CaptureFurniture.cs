/*
 * Reads layout data from a Word document over COM into this snapshot: the section count, header
 * and footer texts, page-number field details, page setups and the number of TOC fields. Each read
 * merges into shared snapshot lists or counters. Two static helpers turn raw field-result text
 * into plain visible text and read a paragraph's rendered list number, returning an empty string
 * when it cannot be read.
 */
using System;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// Stays at its previous value if reading Sections.Count throws.
        /// </summary>
        public int SectionCount;

        /// <summary>
        /// Only ever set to true here, never reset.
        /// </summary>
        public bool FurnitureCaptured;

        /// <summary>
        /// Only incremented here, never reset, so every call adds the TOC fields it finds to the
        /// existing total.
        /// </summary>
        public int TocFieldCount;

        /// 各项 COM 读取分别包在各自的 try/catch 里；单项失败只记日志，
        /// 不会打断一次扫描。
        private void CaptureFurniture(dynamic document)
        {
            // S1：节数。
            try { SectionCount = (int)document.Sections.Count; }
            catch (Exception ex) { Diag.Log("DocSnapshot：读取节数失败：" + ex.Message); }

            // S5：经 WordBridge.ReadSectionFurniture 读出各节页眉、页脚、
            // 封面页眉、封面页脚文本。累积只增不减：前面节有值就记下，
            // 后面节的空值不会抹掉。
            // FurnitureCaptured 仅在 sf.Read 为真时翻 true。
            try
            {
                WordBridge.SectionFurniture sf = WordBridge.ReadSectionFurniture(document);
                // Even when Read is false, the lists below are still merged.
                if (sf.Read) FurnitureCaptured = true;
                // S5 修订记录：封面页眉/页脚按槽位累积。
                foreach (string t in sf.CoverHeaders)
                    if (!CoverHeaderTexts.Contains(t))
                        CoverHeaderTexts.Add(t);
                // Unlike body headers and footers, cover entries have no length check, so one
                // empty string can be stored per list.
                foreach (string t in sf.CoverFooters)
                    if (!CoverFooterTexts.Contains(t))
                        CoverFooterTexts.Add(t);
                // 页眉/页脚整串累积去重：空串不记，与已有任一元素相等则不加。
                foreach (string t in sf.BodyHeaders)
                {
                    if (t.Length > 0 && !HeaderTexts.Contains(t))
                        HeaderTexts.Add(t);
                }
                foreach (string t in sf.BodyFooters)
                {
                    if (t.Length > 0 && !FooterTexts.Contains(t))
                        FooterTexts.Add(t);
                }
                // 页码字段明细（页眉/页脚）逐节累积。
                foreach (WordBridge.FurnitureInfo fi in sf.Infos.FindAll(
                    i => i.IsHeader))
                    HeaderInfos.Add(fi);
                // Split by IsHeader and appended without deduplication, unlike the text lists.
                foreach (WordBridge.FurnitureInfo fi in sf.Infos.FindAll(
                    i => !i.IsHeader))
                    FooterInfos.Add(fi);
                // 页面设置逐节累积，只增不减。
                PageSetups.AddRange(sf.PageSetups);
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：读取页眉页脚失败：" + ex.Message);
            }

            // 目录域：逐个域读取域代码，以 "TOC" 开头即计数。
            try
            {
                // Word collections are 1-based, hence k runs from 1 to Count inclusive.
                object fields = document.Fields;
                int fieldCount = (int)((dynamic)fields).Count;
                for (int k = 1; k <= fieldCount; k++)
                {
                    string fieldCode = WordBridge.FieldCodeText(((dynamic)fields)[k]);
                    // Leading whitespace and letter case are ignored, so a code of " toc \o"
                    // counts as well.
                    if (fieldCode.TrimStart().StartsWith("TOC",
                            StringComparison.OrdinalIgnoreCase))
                        TocFieldCount++;
                }
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：读取域集合失败：" + ex.Message);
            }
        }

        /// 将 Word 域结果文本清洗为干净顺排的可见文本。
        private static string CleanText(string raw)
        {
            // 剥离 0x01、0x02、0x05~0x07、分页/分节符 0x0C 以及换行/回车，最后移除制表符。
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var sb = new System.Text.StringBuilder(raw.Length);
            foreach (char c in raw)
            {
                switch (c)
                {
                    case '\x01':
                    case '\x02':
                    case '\x05':
                    case '\x06':
                    case '\x07':
                    case '\x0C':
                    case '\r':
                    case '\n':
                        continue;
                }
                sb.Append(c);
            }
            // Tabs are removed in a final pass, for example "1\tIntro\r" becomes "1Intro".
            return sb.ToString().Replace("\t", string.Empty);
        }

        /// 安全读取 COM 列表编号——ListString 访问可能抛异常，
        /// 那里不要让异常冒出去。
        private static string SafeListString(object native)
        {
            if (native == null) return string.Empty;
            try
            {
                dynamic p = native;
                // A null ListString becomes an empty string before trimming.
                string listString = Convert.ToString(p.Range.ListFormat.ListString) ?? string.Empty;
                return listString.Trim();
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：读取标题渲染编号失败：" + ex.Message);
                // A failed read returns the same empty string as a null input, so callers cannot
                // tell the two apart.
                return string.Empty;
            }
        }
    }
}
