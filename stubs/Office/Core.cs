// Stand-in for the Office core types (Microsoft.Office.Core) that the add-in names: the ribbon
// callback interfaces the host hands in, and the Office enums. Not Office itself.
using System;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string ribbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    public interface IRibbonUI
    {
        void ActivateTab(string controlID);
        void Invalidate();
        void InvalidateControl(string controlID);
    }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }

    public enum MsoElementType
    {
        msoElementChartTitleNone = 0,
        msoElementChartTitleAboveChart = 2,
        msoElementLegendNone = 100,
        msoElementLegendBottom = 104
    }
}
