/*
 * Turns off Word's on-screen formatting marks in every open window through late-bound calls. It
 * walks the windows by index, takes each window's View, and writes false to five display
 * properties. Each write has its own try, so one unsupported property doesn't stop the others. It
 * then reads ShowParagraphs back and clears it a second time if it is still on. Errors are logged
 * through Diag.Log, not thrown, and a null Application returns at once.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 对 Microsoft.Office.Interop.Word 的 late-binding 薄包装，
    /// 避免直接引用那个沉重的 Interop 程序集。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 批量格式化块提交后调用：关掉 Word 自身的「段落标记 / 裁剪标记 / 文字边界 / 表格虚框」显示。
        ///
        /// 遍历 Application.Windows，逐个取 Window.View 写 false；某个视图不支持某个属性时记日志后跳过。
        /// 设置后读回一次 ShowParagraphs，若仍为 True 再关闭一次 ShowAll / ShowParagraphs 并记录结果。
        /// </summary>
        public static void HideParagraphMarks()
        {
            dynamic app = Application;
            if (app == null) return;

            // 遍历 Application.Windows，逐个视图关掉显示位（失败空跳）
            try
            {
                // Word's Windows collection is indexed from 1, so the loop runs 1..Count; with
                // zero windows nothing runs and no summary is logged.
                int winCount = (int)app.Windows.Count;
                int closed = 0;
                for (int wi = 1; wi <= winCount; wi++)
                {
                    dynamic view = null;
                    try { view = app.Windows[wi].View; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 取窗口视图失败]：" + ex.Message); }
                    // A failed View fetch leaves view null, so that window is skipped and not
                    // counted.
                    if (view == null) continue;

                    try { view.ShowAll = false; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 某些视图没有 ShowAll]：" + ex.Message); }
                    try { view.ShowParagraphs = false; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 某些视图（如大纲/阅读模式）没有 ShowParagraphs]：" + ex.Message); }
                    try { view.ShowCropMarks = false; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 某些视图没有 ShowCropMarks]：" + ex.Message); }
                    try { view.ShowTextBoundaries = false; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 阅读/大纲视图没有 ShowTextBoundaries]：" + ex.Message); }
                    // 关闭「表格虚框」（TableGridlines），独立显式写 false
                    try { view.TableGridlines = false; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 当前视图没有 TableGridlines]：" + ex.Message); }
                    // closed counts each window whose view was obtained, even if every property
                    // write above failed.
                    closed++;
                    try
                    {
                        // The readback catches a setting that did not stick; the retry writes
                        // ShowAll then ShowParagraphs again and logs the final state.
                        if (Convert.ToBoolean(view.ShowParagraphs))
                        {
                            view.ShowAll = false;
                            view.ShowParagraphs = false;
                            Diag.Log("WordBridge：段落标记首次设置被重置，二次关闭后仍显示=" + Convert.ToBoolean(view.ShowParagraphs));
                        }
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge 读回段落标记状态失败]：" + ex.Message); }
                }
                // Any failure reading Windows.Count or indexing a window ends the whole loop in
                // the outer catch.
                if (closed > 0) Diag.Log("WordBridge：已关闭 " + closed + " 个窗口的段落标记/裁剪标记");
            }
            catch (Exception ex) { Diag.Log("WordBridge：隐藏段落标记/文字边界/表格虚框失败：" + ex.Message); }
        }
    }
}
