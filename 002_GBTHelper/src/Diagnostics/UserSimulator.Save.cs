/*
 * Saves the Word document under test, optionally exports it as PDF, and appends the accumulated
 * log to a text file. Save and Flush share one StringBuilder, so Flush must run after Save for the
 * save and export results to reach the file. Every Word call sits in try/catch, so failures become
 * log lines instead of exceptions.
 */
using System;
using System.IO;
using System.Text;

namespace GBTHelper.Diagnostics
{
    // 用户视角自动化自测（只读 Word —— 由用户实际操作）：
    // 反复选择一句合法文本→引用格式→验证结果（改后字号等于模板起止边界交界、
    // 中间是编号、无 ==字==）；期间反复调整薄荷工作台主题，验证主题不泄漏到文档。
    internal static partial class UserSimulator
    {
        // 合法、未出现在正文里的候选（目录点线里的 "…第X页" 曾因此导致误选）
        private static readonly string[] Base = new string[]
        {
            "本文件规定了饲料添加剂中相关成分的术语和定义、技术要求及试验方法。",
            "本文件适用于配合饲料、浓缩饲料和添加剂预混合饲料中该成分的质量控制。",
            "样品经前处理后，采用高效液相色谱法测定其有效成分的含量，结果以质量分数计。",
            "试验所用试剂均为分析纯，水应符合GB/T 6682中三级水的要求，仪器应经计量检定合格。",
            "称取适量试样置于容量瓶中，用流动相定容至刻度，经微孔滤膜过滤后供色谱分析使用。",
            "在规定的色谱条件下，待测组分与其他组分应能达到基线分离，方法的回收率应满足要求。",
            "检验报告应给出测定结果、不确定度及判定结论，并加盖检验检测专用章后方可生效。",
            "生产企业应建立质量管理体系，确保产品从原料进厂到成品出厂的全过程可追溯。",
            "包装储运应符合相关国家标准的规定，运输过程中应防潮、防晒、防止包装破损和污染。",
            "本文件所描述的测定方法其检出限和定量限应满足日常监督抽检工作的实际需要。"
        };

        private static void Save(dynamic doc, string outDir, int iter, StringBuilder log)
        {
            // 用户也会保存(改名)——验证"第二次保存"场景是否正常
            string dir = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(outDir, "usertest-" + iter + ".docx");
            // If SaveAs2 throws, the older SaveAs is tried. Only the second failure is logged as a
            // save failure.
            try { doc.SaveAs2(dir); log.AppendLine("[14] 已保存：" + dir); }
            catch (Exception) { try { doc.SaveAs(dir); log.AppendLine("[14] 已保存(旧接口)：" + dir); } catch (Exception e2) { log.AppendLine("[14] 保存失败：" + e2.Message); } }
            // 再导出 PDF（用户常常边改边导出，这里放最后）
            string pdf = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_PDF");
            // PDF output happens only when this variable names a target path.
            if (!string.IsNullOrEmpty(pdf))
            {
                // 17 is Word's PDF export format value, and false keeps the exported file from
                // opening.
                try { doc.ExportAsFixedFormat(pdf, 17, false); log.AppendLine("[14] 已导出 PDF：" + pdf); }
                catch (Exception e) { log.AppendLine("[14] 导出 PDF 失败：" + e.Message);
                    // As a fallback, the document is saved to the same path using Word's PDF save
                    // format.
                    try { doc.SaveAs2(pdf, 17); log.AppendLine("[14] 已另存为 PDF：" + pdf); } catch (Exception e2){ log.AppendLine("[14] 另存 PDF 也失败：" + e2.Message);} }
            }
        }

        /// <summary>
        /// Each call appends the whole log plus a newline to usertest-last.txt, encoded as UTF-8
        /// without a BOM. Write errors go to Diag.Log.
        /// </summary>
        private static void Flush(string outDir, int iter, StringBuilder log)
        {
            // 只写一个固定名字（不堆积）：证据不依赖终端输出
            try { File.AppendAllText(Path.Combine(outDir, "usertest-last.txt"), log.ToString() + Environment.NewLine, new UTF8Encoding(false)); }
            catch (Exception e) { Diag.Log("UserSimulator：写证据文件失败：" + e.Message); }
        }
    }
}
