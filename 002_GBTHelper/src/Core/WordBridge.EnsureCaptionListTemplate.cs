/*
 * Finds or creates a named Word list template for numbering captions, optionally scoped to an
 * annex letter. It scans the document's ListTemplates for an exact name match and returns the
 * first one found. Otherwise it adds a new template and configures only its first level. Any
 * failure is logged and returns null instead of throwing.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;
using GBTHelper.Core;
using Microsoft.CSharp.RuntimeBinder;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static object EnsureCaptionListTemplate(object doc, string listKey, string prefix, string annexLetter)
        {
            bool noAnnex = string.IsNullOrEmpty(annexLetter);
            // For example, listKey "Fig", prefix "Fig", annex "A" give name "Fig-A" and category
            // "FigA."; an empty annex gives "Fig" and "Fig".
            string templateName = ((!noAnnex) ? (listKey + "-" + annexLetter) : listKey);
            string category = ((!noAnnex) ? (prefix + annexLetter + ".") : prefix);
            try
            {
                dynamic listTemplate = null;
                dynamic templates = ((dynamic)doc).ListTemplates;
                int count = (int)templates.Count;
                int index = 1;
                // Word collections are 1-based, so the loop runs from 1 to count.
                while (index <= count)
                {
                    try
                    {
                        // Per-item errors are swallowed, so one unreadable entry does not stop the
                        // scan.
                        if (string.Equals(Convert.ToString(templates[index].Name), templateName, StringComparison.Ordinal))
                        {
                            return templates[index];
                        }
                    }
                    catch
                    {
                    }
                    index = checked(index + 1);
                }
                listTemplate = templates.Add(true, templateName);
                dynamic level = listTemplate.ListLevels[1];
                level.NumberFormat = category + "%1\u3000";
                level.NumberStyle = 0;
                level.NumberPosition = 0;
                level.TextPosition = 0;
                // In Word's enums, style 0 is Arabic numerals and trailing character 2 means none.
                level.TrailingCharacter = 2;
                Diag.Log("WordBridge：已新建编号列表「" + templateName + "」（" + category + "%1）");
                return listTemplate;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：创建编号列表「" + listKey + "」失败：" + ex.Message);
                return null;
            }
        }
    }
}
