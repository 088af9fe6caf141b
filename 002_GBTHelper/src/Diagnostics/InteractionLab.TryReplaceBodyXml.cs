/*
 * Rewrites the first paragraph of a Word document through Open XML. It takes the first math object
 * from the paragraph's XML and adds the math namespace if missing. It then deletes the paragraph
 * text and inserts the object between a tab run and a tab-plus-(1) run.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO.Compression;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>
        /// 取首段中的第一个 m:oMath，把段内正文替换为 [tab]+oMath+[tab](1)，段尾标记保持不动。
        /// </summary>
        private static bool TryReplaceBodyXml(dynamic doc, out string msg)
        {
            msg = null;
            try
            {
                dynamic para = doc.Paragraphs[1];
                // Both offsets are read before any edit, because the delete shifts later
                // positions.
                int s = Convert.ToInt32(para.Range.Start);
                int e = Convert.ToInt32(para.Range.End);

                string x = Convert.ToString(para.Range.WordOpenXML) ?? string.Empty;
                // The lazy Singleline match takes only the first oMath, even across newlines; [ >]
                // stops oMathPara from matching.
                Match m = Regex.Match(x, @"<m:oMath[ >].*?</m:oMath>", RegexOptions.Singleline);
                if (!m.Success)
                {
                    msg = "段里找不到 m:oMath";
                    return false;
                }
                string oMath = m.Value;
                if (oMath.IndexOf("xmlns:m=", StringComparison.Ordinal) < 0)
                {
                    // A fragment cut from the package can lose its inherited namespace
                    // declaration; $1 restores the consumed space or '>'.
                    oMath = Regex.Replace(oMath, @"^<m:oMath(\s|>)", "<m:oMath xmlns:m=\"http://schemas.openxmlformats.org/officeDocument/2006/math\"$1");
                }
                string wrapped =
                    "<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:tab/></w:r>" +
                    oMath +
                    "<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:tab/><w:t>(1)</w:t></w:r>";

                // 保留段尾标记，只替换段内正文
                doc.Range(s, e - 1).Delete();
                doc.Range(s, s).InsertXML(wrapped);
                msg = "段内容替换为 [tab]+oMath+[tab](1)（" + wrapped.Length + " 字符）";
                return true;
            }
            catch (Exception ex)
            {
                // Any COM or regex failure is returned in msg rather than thrown.
                msg = "XML 替换异常：" + ex.Message;
                return false;
            }
        }
    }
}
