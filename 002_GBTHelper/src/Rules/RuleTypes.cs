namespace GBTHelper.Rules
{
    /// <summary>问题的严重程度（规则文件 severity：error / warning / info）。</summary>
    internal enum Severity
    {
        Error,
        Warning,
        Info
    }

    /// <summary>处理级别（规则文件 decision：auto_fix / ask_user / report_only）。</summary>
    internal enum Decision
    {
        AutoFix,
        AskUser,
        ReportOnly
    }

    /// <summary>规则类别（规则文件 category：structure / wording / format）。</summary>
    internal enum RuleCategory
    {
        Structure,
        Wording,
        Format
    }

    /// <summary>修改标记的种类：改了文字、新插了段落、只改了格式，或不做标记。</summary>
    internal enum MarkKind
    {
        None,
        Text,
        NewParagraph,
        FormatOnly
    }

    /// <summary>长任务的进度回报；返回 false 表示用户已取消。</summary>
    internal interface IProgressReporter
    {
        bool Report(int percent, string text);
    }
}
