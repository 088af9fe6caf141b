/*
 * Keeps the body page's name line matching the name on the cover, trying the cheapest route first:
 * a cached comparison, then a quick field refresh, then reading and rewriting paragraphs inside an
 * edit gate. A per-document cache, shared by every step, holds the last synced name and the
 * located cover and body paragraph indexes, so repeated calls can return without touching Word.
 * Success paths record the synced name in that cache, and failures return false without recording
 * one. Passing force skips the cache check, the quick refresh and the text-equality shortcut.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 骨架排版工具。
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 把正文页的「名称行」同步成与封面名称一致的 STYLEREF 引用域。
        /// <para>
        /// 1) 不传 force 时，若封面读出的名称与缓存中上次成功写入的一致 → 直接返回；
        /// 2) 不传 force 时先尝试快速刷新名称域，成功即返回；
        /// 3) 否则在编辑闸门内：名称行已是 STYLEREF 域则更新该域；否则把正文名称行改写为封面名称
        ///    并转为 STYLEREF 引用域，转域失败时重新套用名称行格式并保留纯文字同步。
        /// </para>
        /// </summary>
        public static bool SyncBodyNameFromCover(dynamic doc, bool force = false)
        {
            WordBridge.NameSyncCache cache = WordBridge.NameSyncCacheFor(doc);
            // The name comes from the cover's controls, and the fast path below only trusts it
            // when it is non-empty.
            string coverName = CoverNameFromControls(doc);

            // 第 1 步（仅不传 force）：缓存快速通道，完全不碰 Word
            if (!force && cache.Synced
                && !string.IsNullOrEmpty(coverName)
                && string.Equals(cache.LastCoverName, coverName, StringComparison.Ordinal))
            {
                return true;
            }

            // 第 2 步（仅不传 force）：快速刷新名称域
            if (!force && RefreshNameFieldsQuick(doc))
            {
                RememberSyncedName(cache, coverName);
                return true;
            }

            // 第 3 步：重型逻辑
            using (WordBridge.EditGate(doc))
            {
                try
                {
                    // Passing the cache fields by ref lets a found index be reused on later calls;
                    // zero or a negative value means the styled paragraph was not found.
                    int coverPara = CachedParagraph(doc, ref cache.CoverPara, "GBalritro_文件名称");
                    int bodyPara = CachedParagraph(doc, ref cache.BodyPara, "GBalritro_正文标准名称");
                    if (coverPara <= 0 || bodyPara <= 0) return false;

                    // 名称行已是 STYLEREF 域：直接更新该域
                    if (BodyNameHasStyleRef(doc, bodyPara))
                    {
                        bool updated = UpdateBodyNameStyleRef(doc, bodyPara);
                        if (updated)
                            RememberSyncedName(cache, coverName);
                        return updated;
                    }

                    // 读取并清理封面名称
                    string cleanedName = CleanCoverName(WordBridge.GetParagraphText(doc, coverPara));
                    // An empty cleaned name leaves nothing to sync, so the body line is left
                    // untouched.
                    if (cleanedName.Length == 0) return false;

                    // 正文名称行文字已与封面一致：仅转为 STYLEREF 引用域
                    string rangeText = CleanCoverName(WordBridge.GetParagraphText(doc, bodyPara));
                    if (!force && string.Equals(rangeText, cleanedName, StringComparison.Ordinal))
                    {
                        bool converted = ConvertBodyNameToStyleRef(doc, bodyPara, cleanedName);
                        // From here on, the cache holds the cleaned paragraph text rather than the
                        // controls' name, so the step-1 shortcut only hits while the two read the
                        // same.
                        if (converted)
                            RememberSyncedName(cache, cleanedName);
                        return converted;
                    }

                    // 兜底方案：改写正文名称行文字后再转域
                    if (!WriteBodyNameText(doc, bodyPara, cleanedName))
                        return false;

                    // The text has already been written at this point, so a failed conversion
                    // still counts as a successful plain-text sync.
                    if (!ConvertBodyNameToStyleRef(doc, bodyPara, cleanedName))
                    {
                        ApplyBodyNameFormat(doc);   // 失败：重新套用名称行格式，保留纯文字同步结果
                        RememberSyncedName(cache, cleanedName);
                        Diag.Log("SkeletonBuilder：正文名称行转 STYLEREF 域失败，已保留纯文字同步「" + cleanedName + "」");
                        return true;
                    }

                    RememberSyncedName(cache, cleanedName);
                    Diag.Log("SkeletonBuilder：正文页名称已同步为封面名称「" + cleanedName + "」并转为 STYLEREF 引用");
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from the Word calls becomes false, and the using block still
                    // disposes the edit gate.
                    Diag.Log("SkeletonBuilder：同步正文页名称失败：" + ex.Message);
                    return false;
                }
            }
        }
    }
}
