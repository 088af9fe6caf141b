/*
 * Brings every STYLEREF field whose code mentions GBalritro_文件名称 in line with the name from
 * CoverNameFromControls. It first updates the field, and if the result text still differs, it
 * writes the name straight into the result. Errors inside the field loop are logged rather than
 * thrown. The method returns true when at least one matching field was found.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        public static bool RefreshNameFieldsQuick(dynamic doc)
        {
            if (doc is null)
            {
                return false;
            }

            // An empty or null name returns false before any field is touched, so no field is ever
            // overwritten with blank text.
            string recordedCoverName = CoverNameFromControls(doc);
            if (string.IsNullOrEmpty(recordedCoverName))
            {
                return false;
            }

            int refreshed = 0;
            int directWrites = 0;
            using (WordBridge.EditGate(doc))
            {
                try
                {
                    dynamic fields = doc.Fields;
                    int fieldCount = fields.Count;
                    // Word field collections are 1-based, so the index runs from 1 to Count
                    // inclusive.
                    for (int fieldIndex = 1; fieldIndex <= fieldCount; fieldIndex++)
                    {
                        string fieldCode = WordBridge.FieldCodeText(doc.Fields[fieldIndex]);
                        // Both substrings must appear, ignoring case, so a STYLEREF to any other
                        // style is skipped.
                        if (fieldCode.IndexOf("STYLEREF", StringComparison.OrdinalIgnoreCase) < 0 || fieldCode.IndexOf("GBalritro_文件名称", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }

                        // This is counted before Update, so a field that fails both the update and
                        // the write still makes the method return true.
                        refreshed++;
                        try
                        {
                            doc.Fields[fieldIndex].Update();
                        }
                        catch (Exception exception)
                        {
                            Diag.Log("SkeletonBuilder：保存前刷域失败，改为写域结果：" + exception.Message);
                        }

                        // A null result text is treated as empty, and SameName decides whether the
                        // updated result already matches.
                        bool hasStaleText = !SameName(Convert.ToString(doc.Fields[fieldIndex].Result.Text) ?? string.Empty, recordedCoverName);
                        if (!hasStaleText)
                        {
                            continue;
                        }

                        try
                        {
                            doc.Fields[fieldIndex].Result.Text = recordedCoverName;
                            directWrites++;
                        }
                        catch (Exception exception)
                        {
                            Diag.Log("SkeletonBuilder：保存前写域结果也失败（不拦保存）：" + exception.Message);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Diag.Log("SkeletonBuilder：保存前快速刷新名称失败（不拦保存）：" + exception.Message);
                }
            }
            if (refreshed > 0)
            {
                Diag.Log("SkeletonBuilder：保存前刷新正文名称域 " + refreshed + " 个" + (directWrites > 0 ? "（其中 " + directWrites + " 个改为直接写域结果）" : ""));
                try { doc.Application.ScreenRefresh(); } catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder：ScreenRefresh 失败]：" + ex.Message); }
            }

            return refreshed > 0;
        }
    }
}
