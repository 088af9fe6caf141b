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
            bool flag = string.IsNullOrEmpty(annexLetter);
            // With an annex letter, the template name gets a suffix, so each annex has its own
            // list: listKey "Fig" and annex "A" give "Fig-A". With no annex letter, the name is
            // listKey alone.
            string text = ((!flag) ? (listKey + "-" + annexLetter) : listKey);
            // The annex letter and a dot go into the caption prefix: prefix "Fig" and annex "A"
            // give "FigA.", so captions read "FigA.1".
            string category = ((!flag) ? (prefix + annexLetter + ".") : prefix);
            try
            {
                dynamic listLevels = null;
                dynamic val = ((dynamic)doc).ListTemplates;
                int num = (int)val.Count;
                int num2 = 1;
                while (num2 <= num)
                {
                    try
                    {
                        // A template whose Name cannot be read is skipped instead of stopping the
                        // search.
                        if (string.Equals(Convert.ToString(val[num2].Name), text, StringComparison.Ordinal))
                        {
                            return val[num2];
                        }
                    }
                    catch
                    {
                    }
                    num2 = checked(num2 + 1);
                }
                // A new template is created only when no template already has this exact,
                // case-sensitive name.
                listLevels = val.Add(true, text);
                dynamic level = listLevels.ListLevels[1];
                // "%1" is replaced by the level's number, followed by an ideographic space.
                level.NumberFormat = category + "%1\u3000";
                level.NumberStyle = 0;
                level.NumberPosition = 0;
                level.TextPosition = 0;
                level.TrailingCharacter = 2;
                Diag.Log("WordBridge：已新建编号列表「" + text + "」（" + category + "%1）");
                return listLevels;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：创建编号列表「" + listKey + "」失败：" + ex.Message);
                // Callers get null on any failure, including a failed lookup.
                return null;
            }
        }
    }
}
