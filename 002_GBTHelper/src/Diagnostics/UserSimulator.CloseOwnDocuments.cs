/*
 * Closes every open document in a late-bound automation object's Documents collection whose full
 * path starts with the output directory, and picks a template from an environment variable,
 * falling back to "enterprise" and then the library's first entry.
 */
using System;
using System.IO;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class UserSimulator
    {
        private static void CloseOwnDocuments(object app, string outDir)
        {
            try
            {
                // A null or empty outDir closes nothing.
                string target = string.IsNullOrEmpty(outDir) ? null : Path.GetFullPath(outDir);
                if (target == null) return;
                int safety = 0;
                int count = (int)((dynamic)app).Documents.Count;
                // Walks from the last index down, so a closed document doesn't shift the indexes
                // still to visit; with 80 documents only 80 to 31 are checked.
                for (int i = count; i >= 1 && safety < 50; i--, safety++)
                {
                    dynamic d = ((dynamic)app).Documents[i];
                    string path;
                    try { path = Convert.ToString(d.FullName) ?? string.Empty; } catch { continue; }
                    if (path.Length == 0) continue;
                    if (!path.StartsWith(target, StringComparison.OrdinalIgnoreCase)) continue;
                    // A failed close is logged and the loop goes on.
                    try { d.Close(0); } catch (Exception ex) { Diag.Log("UserSimulator：关闭自己的文档失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("UserSimulator：关闭文档时异常（可忽略）：" + ex.Message); }
        }

        private static TemplateInfo ResolveTemplate()
        {
            // 允许用 GBTHELPER_AUTORUN_COVER 指定封面类型；默认企业标准 enterprise
            return TemplateLibrary.Find(Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_COVER"))
                ?? TemplateLibrary.Find("enterprise") ?? TemplateLibrary.All[0];
        }
    }
}
