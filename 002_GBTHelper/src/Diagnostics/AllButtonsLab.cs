/*
 * Checks the add-in's ribbon buttons in two stages and writes the results to the shared report.
 * First it loads the ribbon XML from the assembly's embedded resources, scans the control tags
 * into Ctrl records and checks them by reflection against the callbacks on GBTHelperRibbon. Then
 * it builds a skeleton document from a template and runs the style buttons, then the callback
 * buttons, on the active document. Finally it saves that document. The skeleton must be built
 * before ActiveDocument is read, and a failure at either stage ends the run with one report line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 全按钮验收：解析真实功能区 XML，逐个找到它的回调，逐个触发一遍。
    /// 输出每一个按钮「有没有动作、动作成没成功、成功之后文档变成什么样」。
    /// </summary>
    internal static partial class AllButtonsLab
    {
        public static void Run(StringBuilder report, string outDir)
        {
            // ===== 一、静态校验：解析 XML，不依赖任何运行时状态 =====
            List<Ctrl> controls;
            string xml;
            if (!TryLoadRibbon(out xml, out controls))
            {
                report.AppendLine("[all] 读取功能区 XML 失败");
                return;
            }
            report.AppendLine("[all] 功能区控件共 " + controls.Count + " 个（XML " + xml.Length + " 字符）");
            StaticChecks(report, controls);

            // ===== 二、逐个触发 =====
            dynamic app = GBTHelper.Core.WordBridge.Application;
            string fb;
            // Uses the first library template when "national" is not found. A null result from
            // Build stops the run before any document is touched, and fb carries the reason.
            if (GBTHelper.Core.SkeletonBuilder.Build(GBTHelper.Core.TemplateLibrary.Find("national") ?? GBTHelper.Core.TemplateLibrary.All[0], out fb) == null)
            {
                report.AppendLine("[all] 骨架生成失败：" + fb);
                return;
            }

            // The document is read only after Build has run, and both trigger passes act on this
            // same document.
            dynamic doc = app.ActiveDocument;
            StyleButtons(report, doc, controls);
            CallbackButtons(report, doc, controls);

            // 16 is Word's default document format (docx). A save failure is written to the report
            // instead of being thrown.
            try { string outPath = Path.Combine(outDir, "lab_allbuttons.docx"); doc.SaveAs2(outPath, 16); report.AppendLine("[all] 已存: " + outPath); } catch (Exception e) { report.AppendLine("[all] 存盘失败：" + e.Message); }
        }

        // ------------------------------------------------------------------
        // XML 解析：不用 XmlDocument，直接正则扫控件标签。
        // 功能区 XML 是编译进程序集的嵌入资源，读不到文件。
        // ------------------------------------------------------------------
        private static bool TryLoadRibbon(out string xml, out List<Ctrl> controls)
        {
            xml = null;
            controls = new List<Ctrl>();

            Assembly asm = typeof(AllButtonsLab).Assembly;
            foreach (string name in asm.GetManifestResourceNames())
            {
                // The match is case-insensitive, and the break keeps only the first matching
                // resource.
                if (name.EndsWith("GBTHelperRibbon.xml", StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream s = asm.GetManifestResourceStream(name))
                    using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    {
                        xml = r.ReadToEnd();
                        break;
                    }
                }
            }
            // A missing or empty resource counts as failure, so the caller skips every check.
            if (string.IsNullOrEmpty(xml)) return false;

            // 匹配所有控件标签：button / menu / dropDown / gallery 等
            // 再从同一标签里扣出 id、label、onAction、tag
            Regex tag = new Regex(
                "<(/?)(button|menu|dropDown|gallery|checkBox|toggleButton|comboBox|dynamicMenu|splitButton|editBox)\\b([^>]*?)(/?)>",
                RegexOptions.Singleline);
            // Only double-quoted attributes are captured, so single-quoted values come back empty.
            Regex attr = new Regex("(\\w+)\\s*=\\s*\"([^\"]*)\"");
            Stack<Ctrl> stack = new Stack<Ctrl>();

            foreach (Match m in tag.Matches(xml))
            {
                bool closing = m.Groups[1].Value == "/";
                string kind = m.Groups[2].Value;
                Dictionary<string, string> a = new Dictionary<string, string>();
                foreach (Match am in attr.Matches(m.Groups[3].Value))
                    a[am.Groups[1].Value] = am.Groups[2].Value;
                bool selfClose = m.Groups[4].Value == "/";

                // Closing tags carry no attributes worth keeping; they only end the innermost open
                // container.
                if (closing)
                {
                    if (stack.Count > 0) stack.Pop();
                    continue;
                }

                Ctrl c = new Ctrl
                {
                    Kind   = kind,
                    Id     = Get(a, "id"),
                    Label  = Get(a, "label"),
                    Action = Get(a, "onAction"),
                    Tag    = Get(a, "tag")
                };
                // Every control tag opened directly under the innermost open container counts as a
                // child, including tags without an id. For example, a menu holding two buttons
                // ends with Children = 2.
                if (stack.Count > 0) stack.Peek().Children++;
                // 带 id 的才是真正的控件（菜单也带 id）
                if (!string.IsNullOrEmpty(c.Id)) controls.Add(c);

                // 菜单需要配对出栈以便统计子项；自闭合菜单没有子项
                if (!selfClose)
                {
                    // Only these three kinds open a nesting level; galleries and split buttons do
                    // not.
                    if (kind == "menu" || kind == "dropDown" || kind == "dynamicMenu")
                        stack.Push(c);
                }
            }
            return true;
        }

        private static string Get(Dictionary<string, string> dict, string key)
        {
            // A missing attribute becomes an empty string, never null, so the checks test with
            // IsNullOrEmpty.
            string v; return dict.TryGetValue(key, out v) ? v : string.Empty;
        }

        private static void StaticChecks(StringBuilder report, List<Ctrl> controls)
        {
            report.AppendLine("[all] ==== 一、静态契约 ====");
            // Ids are compared case-insensitively, so "btnA" and "BtnA" count as one duplicate.
            HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int dupIds = 0, noLabel = 0, noCb = 0, noTag = 0, emptyMenus = 0;

            Type rt = typeof(GBTHelper.GBTHelperRibbon);
            BindingFlags bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            foreach (var c in controls)
            {
                if (!ids.Add(c.Id)) { dupIds++; report.AppendLine("   ✗ id 重复：" + c.Id); }
                if (c.Kind == "button" && string.IsNullOrEmpty(c.Label)) { noLabel++; report.AppendLine("   ✗ 无标签：" + c.Id); }
                if (c.Kind == "menu" && c.Children == 0) { emptyMenus++; report.AppendLine("   ✗ 空菜单：" + c.Id); }
                if (!string.IsNullOrEmpty(c.Action))
                {
                    // A callback must be an instance method of any visibility on GBTHelperRibbon
                    // that takes exactly one IRibbonControl.
                    if (rt.GetMethod(c.Action, bf, null, new Type[] { typeof(Microsoft.Office.Core.IRibbonControl) }, null) == null)
                    { noCb++; report.AppendLine("   ✗ 回调不存在：" + c.Id + " → " + c.Action); }
                    // OnApplyStyle relies on the tag to choose the style, so an empty tag is
                    // flagged.
                    if (c.Action == "OnApplyStyle" && string.IsNullOrEmpty(c.Tag))
                    { noTag++; report.AppendLine("   ✗ 套样式按钮没有 tag：" + c.Id); }
                }
            }
            int btns = 0, menus = 0;
            // Every kind other than menu, including dropDown, is counted as a button here.
            foreach (var c in controls) { if (c.Kind == "menu") menus++; else btns++; }
            report.AppendLine("   控件 " + controls.Count + " 个（button " + btns + " / menu " + menus + "）；"
                + "id 重复 " + dupIds + "，无标签 " + noLabel + "，回调缺失 " + noCb + "，套样式缺 tag " + noTag + "，空菜单 " + emptyMenus
                + (dupIds + noLabel + noCb + noTag + emptyMenus == 0 ? "  ✔ 全通过" : "  ✗ 有问题"));
            report.AppendLine("   菜单明细：");
            foreach (var m in controls) if (m.Kind == "menu") report.AppendLine("      " + m.Id + "「" + m.Label + "」子项 " + m.Children);
        }
    }
}
